//============================================
// world gen
//============================================
public delegate void newOnWorldGenerationComplete(EdgeDynamicWorldSettings edgeSettings);
