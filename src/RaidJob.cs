/// <summary>
/// Two enums: three raid jobs, and five raid states numbered 0 to 4.
/// </summary>
public enum RaidJob
{
    Guard,
    AssultBase,
    BuildOutpost,
}


public enum RaidState
{
    TargetPathing,
    ReleaseSquad,
    RecoverSquad,

    AssultingOrbit,
    AssultRelease,
}
