namespace FenveRa
{
    // The client's major version numbers, so (int)version >= 14 means 2010 or later.
    public enum OBDELIXOutlookVersion
    {
        v0 = 0,
        v2000 = 9,
        v2002 = 10,
        v2003 = 11,
        OBDELIXOutlookVersion11 = v2003,
        v2007 = 12,
        v2010 = 14,
        OBDELIXOutlookVersion14 = v2010,
        v2013 = 15
    }

    // The host's major version numbers as for OBDELIXOutlookVersion; the two mail-only hosts come before.
    public enum OBDELIXHostVersion
    {
        v2000 = 9,
        v2002 = 10,
        v2003 = 11,
        v2007 = 12,
        v2010 = 14,
        v2013 = 15,
        vOE6 = 6,
        vOEVista = 7
    }

    // The Office colour schemes: 10 + n for 2007, 20 + n for 2010, 30 + n for 2013.
    public enum ThemeColorIndex
    {
        Unknown = -1,
        Office2007_Blue = 10,
        Office2007_Silver = 11,
        Office2007_Black = 12,
        Office2010_Blue = 20,
        Office2010_Silver = 21,
        Office2010_Black = 22,
        Office2013_White = 30,
        Office2013_LightGray = 31,
        Office2013_DarkGray = 32
    }
}
