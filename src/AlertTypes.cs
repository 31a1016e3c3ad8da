/*
 * Lists the wireless configuration alert categories the scanner can raise, from band steering and
 * channel interference to security and capability checks. No member has an explicit value, so each
 * one takes its place in declaration order starting at zero, and inserting or reordering members
 * changes the number of every later member wherever these are stored or compared as integers.
 */
namespace WiFiScanner
{
    public enum AlertTypes
    {
        BandSteering,

        BeaconOverhead,

        LRAndMBR,

        HiddenNetworks,

        LoadBalancing,

        TransmitBeamforming,

        RSSIPerBand,

        ClientPerRadio,

        CoChannelInterference,

        OverlappingChannels,

        AdjacentChannelInterference,

        PrimarySecondaryOBSSInterference,

        PrimarySecondaryCoverage,

        Channel144,

        DFSChannelsInUse,

        DFSChannelsNotInUse,

        WideChannels,

        CountryCode,

        LowSideSecondaryChannels,

        BSSLoadIE,

        CipherSuites,

        MaxAMPDULength,

        DTIMPeriod,

        K80211K,

        R80211R,

        V80211V,

        E80211E,

        SameSSIDMultipleBands,

        LongGuardInterval,

        ChannelWidthMixed,

        MerakiMesh,

        R80211ROTD,

        LowAPUptime,

        HIGHTPC,

        No80211h,

        STBC,

        MFPRequired,

        ERPProtectionDetected,

        WMMWFAIEEE,

        NoWMM,

        FoutryMHzIntolerant,

        RateLimiting,

        HighStreamCapableAPDetected,

        WPA3SAEDetected,

        SixGHzAPDetected

    }
}
