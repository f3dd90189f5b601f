/// <summary>
/// Callback receiving a category, its new uint XP, and whether the rank changed.
/// </summary>
public delegate void OnResearchKnowledgeXPChange(KnowledgeCategory category, uint newXPAmount, bool rankChange);
