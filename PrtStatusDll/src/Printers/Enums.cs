/*
 * Declares integer enums whose member values match the codes of the textual conventions named in
 * each summary, so an integer code can be cast straight to a named member. The numbers are the
 * only logic here. Members are not numbered from zero, and several enums skip codes. A cast of an
 * unlisted integer still succeeds, but it yields an unnamed value that Enum.IsDefined rejects and
 * that ToString prints as a bare number. DatabaseOperation stands apart because it counts from
 * zero.
 */
namespace PrtStatusDll.Printers
{
    /// <summary>
    /// prtMarkerColorantTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum MyProcessColorants
    {
        /// <summary>
        /// Numbering starts at 1, so a default-initialized field of this type holds 0, which names
        /// no member; 1 and 2 are the other and unknown codes repeated across these enums.
        /// </summary>
        other = 1,
        unknown = 2,
    }

    /// <summary>
    /// prtMarkerColorantTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum MySpotColorants
    {
        other = 1,
        unknown = 2,
    }

    /// <summary>
    /// Printer status
    /// </summary>
    public enum MyStatus
    {
        other = 1,
        unknown = 2,
    }

    /// <summary>
    /// prtMarkerCounterTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum MyCounterTech
    {
        other = 1,
        unknown = 2,
        /// <summary>
        /// Technology codes run from 3 to 27 without gaps, so every integer from 1 to 27 casts to a
        /// named member; for example, 4 becomes electrophotographicLaser.
        /// </summary>
        electrophotographicLED = 3,
        electrophotographicLaser = 4,
        electrophotographicOther = 5,
        impactMovingHeadDotMatrix9pin = 6,
        impactMovingHeadDotMatrix24pin = 7,
        impactMovingHeadDotMatrixOther = 8,
        impactMovingHeadFullyFormed = 9,
        impactBand = 10,
        impactOther = 11,
        inkjetAqueous = 12,
        inkjetSolid = 13,
        inkjetOther = 14,
        pen = 15,
        thermalTransfer = 16,
        thermalSensitive = 17,
        thermalDiffusion = 18,
        thermalOther = 19,
        electroerosion = 20,
        electrostatic = 21,
        photographicMicrofiche = 22,
        photographicImagesetter = 23,
        photographicOther = 24,
        ionDeposition = 25,
        eBeam = 26,
        typesetter = 27,
    }

    /// <summary>
    /// prtSubUnitTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum MyCounterUnit
    {
        /// <summary>
        /// Codes 1, 2, 10 and 12 to 15 have no member here, so casting 10 gives an unnamed value
        /// whose ToString returns "10".
        /// </summary>
        tenThousandthsOfInches = 3,
        micrometers = 4,
        characters = 5,
        lines = 6,
        impressions = 7,
        sheets = 8,
        dotRow = 9,
        hours = 11,
        feet = 16,
        meters = 17
    }

    /// <summary>
    /// prtMediaUnitTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum MediaUnit
    {
        /// <summary>
        /// These two values equal the same-named members of MyCounterUnit, so converting
        /// MediaUnit.micrometers through int to MyCounterUnit gives MyCounterUnit.micrometers,
        /// value 4.
        /// </summary>
        tenThousandthsOfInches = 3,
        micrometers = 4,
    }

    /// <summary>
    /// int prtMarkerLifeTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum MyLifeCount
    {
        other = 1,
        unknown = 2,
    }

    /// <summary>
    /// prtMarkerPowerOnTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum MyPowerOnCount
    {
        other = 1,
        unknown = 2,
    }

    /// <summary>
    /// OnOff PresentOnOffTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum PresentOnOff
    {
        /// <summary>
        /// Code 2 has no member in this enum, unlike most others here, so a 2 casts to an unnamed
        /// value.
        /// </summary>
        other = 1,
        on = 3,
        off = 4,
        notPresent = 5
    }

    /// <summary>
    /// Open Intraclose PrtCoverStatusTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum CoverStatus
    {
        other = 1,
        unknown = 2,
        coverOpen = 3,
        coverClosed = 4,
        interlockOpen = 5,
        interlockClosed = 6
    }

    /// <summary>
    /// PrtInputTypeTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum InputType
    {
        other = 1,
        unknown = 2,
        sheetFeedAutoRemovableTray = 3,
        sheetFeedAutoNonRemovableTray = 4,
        sheetFeedManual = 5,
        continuousRoll = 6,
        continuousFanFold = 7,
    }

    /// <summary>
    /// PrtOutputTypeTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum OutputType
    {
        other = 1,
        unknown=2,
        removableBin = 3,
        unRemovableBin=4,
        continuousRollDevice=5,
        mailBox=6,
        continuousFanFold=7,
    }

    /// <summary>
    /// PrtOutputDeliveryOrientationTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum OutputPageDeliveryOrientation
    {
        /// <summary>
        /// Only 3 and 4 are named, so neither the default 0 nor the codes 1 and 2 map to a member.
        /// </summary>
        faceUp = 3,
        faceDown = 4,
    }

    /// <summary>
    /// Orientation PrtOutputStackingOrderTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum OutputStackingOrder
    {
        /// <summary>
        /// Code 1 has no member, so only 2, 3 and 4 are named.
        /// </summary>
        unknown = 2,
        firstToLast = 3,
        LastToFirst = 4
    }

    /// <summary>
    /// PrtMarkerSuppliesClassTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum SupplyClass
    {
        /// <summary>
        /// Code 2 is skipped, so the named values are 1, 3 and 4.
        /// </summary>
        other=1,
        supplyThatIsConsumed=3,
        receptacleThatIsFilled=4
    }

    /// <summary>
    /// PrtAlertSeverityLevelTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum AlertSeverityLevel
    {
        /// <summary>
        /// Code 2 is skipped, so a 2 casts to an unnamed value.
        /// </summary>
        other=1,
        critical=3,
        warning=4,
        warningBinaryChangeEvent=5
    }

    /// <summary>
    /// "PrtAlertTrainingLevelTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum AlertTrainingLevel
    {
        other=1,
        unknown=2,
        untrained=3,
        trained=4,
        fieldService=5,
        management=6,
        noInterventionRequired=7
    }

    /// <summary>
    /// PrtConsoleColorTC ::= TEXTUAL-CONVENTION
    /// </summary>
    public enum ConsoleColor
    {
        /// <summary>
        /// Inside this namespace, the bare name ConsoleColor binds to this enum rather than
        /// System.ConsoleColor, because types in the enclosing namespace are found before those
        /// imported by using directives.
        /// </summary>
        other = 1,
        unknown = 2,
        white = 3,
        red = 4,
        green = 5,
        blue = 6,
        cyan = 7,
        magenta = 8,
        yellow = 9,
        orange = 10
    }

    /// <summary>
    /// Database operation
    /// </summary>
    public enum DatabaseOperation
    {
        /// <summary>
        /// Numbered from zero, so a default-initialized DatabaseOperation is Insert.
        /// </summary>
        Insert = 0,
        Update = 1,
        Delete = 2,
    }
}
