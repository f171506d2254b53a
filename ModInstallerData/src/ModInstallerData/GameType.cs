namespace ModInstallerData
{
    /// <summary>
    /// Games the shared code knows. This program is built for FC6; the others are named by shared steps.
    /// </summary>
    public enum GameType
    {
        FC3,
        FC4,
        FC5,
        FCND,
        FC6,
        ARK,
        CP77,
        D2R,
        Delta,
        Nomad,
        UCOP,
        UCOP2,
        GZ,
        MGSV,
        ME1,
        MM6,
        MM7,
        MM8
    }
}
