/*
 * Holds a flat set of configuration values and live readings, one public property per value, each
 * marked either with a numeric GatewayTag or with LocalTag, alongside a few computed and
 * view-level values. When the type is first used, reflection over these attributes builds static
 * read-only tables: Id to attribute, attribute to property, property name to property,
 * array-tagged properties, and the list of LocalTag properties. Callers can use these tables to
 * read or write a property by tag number or name without naming it in code. Several mutable static
 * dictionaries are also declared; they start empty and every instance shares them. The constructor
 * sets NozzleMax to 224 and sizes seventeen per-nozzle arrays to that count, so those arrays exist
 * before any indexed write.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;


namespace Solriren.Domain.Gateway.State
{
    /// <summary>
    /// Formatter-based serialization stores every instance field, including auto-property backing
    /// fields and the public secondarysConfigured field, and skips all static tables.
    /// Formatter-based deserialization does not run the constructor, so NozzleMax and the nozzle
    /// arrays come from the stream and are not reset to 224.
    /// </summary>
    [Serializable]
    public class GatewayState
    {
        /// <summary>
        /// NozzleMax is assigned before any array is created because each length below reads it. If
        /// the assignments were reordered, the arrays allocated first would see the default 0 and
        /// end up empty. With 224, every array has indices 0 to 223, and NozzleLocY[224] throws
        /// IndexOutOfRangeException.
        /// </summary>
        public GatewayState()
        {
            NozzleMax = 224;

            // Only these seventeen arrays are allocated here. NozzleVcmCh, NozzleVcmIdx,
            // NozzleVcmAdr, NozzleVcmPos, NozzleValveSize, the preset flow gain, rank and nozzle
            // size arrays, NozzleVtCh, NozzleForceOn, SoftBoom1Switch, the Vcm arrays and
            // BoomAAPressure stay null until something assigns them, so callers must check them
            // before indexing. Changing NozzleMax later does not resize any array, because its
            // setter only stores the number.
            NozzleAAAppRate = new uint[NozzleMax];
            NozzleAADutyCycle = new byte[NozzleMax];
            NozzleAAFlowRate = new ushort[NozzleMax];
            NozzleAAPressure = new ushort[NozzleMax];
            NozzleAASpeed = new uint[NozzleMax];
            NozzleAppRate = new uint[NozzleMax];
            NozzleAuxCh = new byte[NozzleMax];
            NozzleBoomCh = new byte[NozzleMax];
            NozzleDutyCycle = new byte[NozzleMax];
            NozzleErrorCode = new byte[NozzleMax];
            NozzleExtra = new byte[NozzleMax];
            NozzleFlowRate = new ushort[NozzleMax];
            NozzleLocX = new short[NozzleMax];
            NozzleLocY = new int[NozzleMax];
            NozzlePressure = new ushort[NozzleMax];
            NozzleWidth = new ushort[NozzleMax];
            NozzleSpeed = new uint[NozzleMax];
        }

        /// <summary>
        /// Builds a new ten-element array on every read. Element 0 comes from
        /// BoomPreset1Number1Name and element 9 from BoomPreset1Number10Name. Each getter already
        /// turns a null field into "Undefined", so no element is ever null. For example, with only
        /// the third name set to "Wide", the result is Undefined, Undefined, Wide, then seven more
        /// Undefined. Changing the returned array does not change any stored name. The property has
        /// no setter, so a caller writing through LocalProperties must skip it.
        /// </summary>
        [LocalTag]
        public string[] PresetNames => new[]
        {
            BoomPreset1Number1Name,
            BoomPreset1Number2Name,
            BoomPreset1Number3Name,
            BoomPreset1Number4Name,
            BoomPreset1Number5Name,
            BoomPreset1Number6Name,
            BoomPreset1Number7Name,
            BoomPreset1Number8Name,
            BoomPreset1Number9Name,
            BoomPreset1Number10Name,
        }.Select(n => n ?? "Undefined").ToArray();

        /// <summary>
        /// Backed by the explicit field preset1Extras and otherwise behaves like an auto-property,
        /// storing and returning the value unchanged, including null. Because it carries LocalTag
        /// rather than GatewayTag, it appears in LocalProperties and in none of the tag lookup
        /// tables.
        /// </summary>
        [LocalTag]
        public string Preset1Extras
        {
            get => preset1Extras;
            set => preset1Extras = value;
        }
        /// <summary>
        /// Auto-properties with the same outward behaviour as Preset1Extras; both are null until
        /// set.
        /// </summary>
        [LocalTag]
        public string Preset2Extras { get; set; }
        [LocalTag]
        public string Preset3Extras { get; set; }

        /// <summary>
        /// Each property whose GatewayTag reports a Max of 1 is collected into Tags,
        /// TagsAndProperties and PropertyNameDictionary, with its numeric Id as the lookup key. Ids
        /// must stay distinct across these properties; otherwise building those static tables can
        /// throw during type initialization, and every later use of GatewayState then fails.
        /// </summary>
        [GatewayTag(1)]
        public byte TaskMode { get; set; } //Task Hub
        [GatewayTag(2)]
        public byte FluidMode { get; set; } //Fluid Hub
        [GatewayTag(3)]
        public byte ProductMode { get; set; } //Product Hub
        [GatewayTag(6)]
        public byte OverlapControlEnabled { get; set; } //Overlap
        [GatewayTag(7)]
        public byte MasterSwitchSource { get; set; } //Task Hub
        [GatewayTag(8)]
        public byte BoomSwitchSource { get; set; } //Task Hub
        [GatewayTag(9)]
        public byte PressureRxMethod { get; set; } //Task Hub
        [GatewayTag(10)]
        public byte TaskCtrlSectionMax { get; set; } //Task Hub
        [GatewayTag(11)]
        public byte TcSections { get; set; } //Task Hub
        [GatewayTag(13)]
        public byte VTSelected { get; set; } //Tablet ID Record
        [GatewayTag(14)]
        public byte TCSelected { get; set; } //Tablet ID Record
        [GatewayTag(15)]
        public ushort DefaultNozzleSpacing { get; set; } //Task Hub
        [GatewayTag(17)]
        public byte AuxBoomConfig { get; set; } //User Settings record, not be confused with runtime field name "AuxBoomDefault"
        [GatewayTag(20)]
        public byte ValveType { get; set; } //User Settings record
        /// <summary>
        /// Id 37 is declared ahead of 35 and 36. The lookup tables are keyed by Id rather than by
        /// position, so declaration order has no effect on them.
        /// </summary>
        [GatewayTag(37)]
        public byte Language { get; set; } //Task Hub language selection
        [GatewayTag(35)]
        public byte UnitsPressure { get; set; } //Task Hub
        [GatewayTag(36)]
        public byte UnitsVolume { get; set; } //Task Hub
        [GatewayTag(38)]
        public byte ServoType { get; set; } //System Settings record
        [GatewayTag(39)]
        public byte PresetRateAvg { get; set; } //Task Hub
        [GatewayTag(40)]
        public ushort PressureRunHoldDelay { get; set; } //Task Hub
        [GatewayTag(41)]
        public byte NozzlePwmCycleTime { get; set; } //Task Hub
        [GatewayTag(42)]
        public byte ServoManualSpeed { get; set; } //Task Hub
        [GatewayTag(43)]
        public byte FlowMeter1Type { get; set; } //Product Hub
        [GatewayTag(44)]
        public byte FlowMeter1ErrLimit { get; set; } //Product Hub
        [GatewayTag(45)]
        public float FlowMeter1Calibration { get; set; } //Product Hub
        [GatewayTag(46)]
        public ushort FlowMeter1Minimum { get; set; } //Product Hub
        [GatewayTag(47)]
        public ushort FlowMeter1LowRate { get; set; } //Product Hub
        [GatewayTag(48)]
        public byte FlowMeter2Type { get; set; } //Product Hub
        [GatewayTag(49)]
        public byte FlowMeter2ErrLimit { get; set; } //Product Hub
        [GatewayTag(50)]
        public float FlowMeter2Calibration { get; set; } //Product Hub
        [GatewayTag(51)]
        public ushort FlowMeter2Minimum { get; set; } //Product Hub
        [GatewayTag(52)]
        public ushort FlowMeter2LowRate { get; set; } //Product Hub
        /// <summary>
        /// Sensor 1 uses Ids 53 to 57 and sensor 2 repeats the same five float fields at Ids 58 to
        /// 62. A value for one sensor therefore never lands in the other sensor's fields.
        /// </summary>
        [GatewayTag(53)]
        public float PSensor1MinVolt { get; set; } //Fluid Hub
        [GatewayTag(54)]
        public float PSensor1MaxVolt { get; set; } //Fluid Hub
        [GatewayTag(55)]
        public float PSensor1MinPressure { get; set; } //Fluid Hub
        [GatewayTag(56)]
        public float PSensor1MaxPressure { get; set; } //Fluid Hub
        [GatewayTag(57)]
        public float PSensor1Offset { get; set; } //Fluid Hub
        [GatewayTag(58)]
        public float PSensor2MinVolt { get; set; } //Fluid Hub
        [GatewayTag(59)]
        public float PSensor2MaxVolt { get; set; } //Fluid Hub
        [GatewayTag(60)]
        public float PSensor2MinPressure { get; set; } //Fluid Hub
        [GatewayTag(61)]
        public float PSensor2MaxPressure { get; set; } //Fluid Hub
        [GatewayTag(62)]
        public float PSensor2Offset { get; set; } //Fluid Hub
        [GatewayTag(63)]
        public float SpecificGravity1 { get; set; } //Task Hub
        [GatewayTag(64)]
        public float SpecificGravity2 { get; set; } //Task Hub
        [GatewayTag(67)]
        public float Nh3StrainerPressureMax { get; set; } //Hub Hub
        [GatewayTag(68)]
        public float Nh3MinimumOutletPressure { get; set; } //Fluid Hub
        [GatewayTag(69)]
        public float NozzleShutoffLimit { get; set; } //Task Hub
        [GatewayTag(70)]
        public float PumpShutoffLimit { get; set; } //Task Hub
        [GatewayTag(71)]
        public uint PumpPressureMax { get; set; } //Task Hub
        [GatewayTag(73)]
        public uint PumpFlowMax { get; set; } //Task Hub
        [GatewayTag(75)]
        public float PumpPulsesPerRev { get; set; } //Task Hub
        [GatewayTag(77)]
        public float PumpMaxSpeed { get; set; } //Task Hub
        [GatewayTag(79)]
        public byte MachineType { get; set; } //Task Hub
        [GatewayTag(80)]
        public byte BoomType { get; set; } //Task Hub
        [GatewayTag(81)]
        public byte GpsSource { get; set; } //Task Hub
        [GatewayTag(82)]
        public byte CompassEnabled { get; set; } //Task Hub
        [GatewayTag(83)]
        public byte CompassCalibration { get; set; } //Task Hub
        [GatewayTag(84)]
        public byte GyroEnabled { get; set; } //Task Hub
        [GatewayTag(85)]
        public byte ContourEnabled { get; set; } //Task Hub
        [GatewayTag(86)]
        public byte OverlapRate { get; set; } //Overlap
        /// <summary>
        /// These distances and the offsets that follow are signed 16-bit values (range -32768 to
        /// 32767), so negative values are representable. The class applies no units or scaling;
        /// values are stored as received.
        /// </summary>
        [GatewayTag(87)]
        public short SidewardOverlapDistance { get; set; } //Overlap
        [GatewayTag(88)]
        public short ForwardOverlapDistance { get; set; } //Overlap
        [GatewayTag(89)]
        public short BackwardOverlapDistance { get; set; } //Overlap
        [GatewayTag(90)]
        public short BoundaryDistance { get; set; } //Task Hub
        [GatewayTag(91)]
        public short BoundaryDistanceF { get; set; } //Task Hub
        [GatewayTag(92)]
        public short BoundaryDistanceR { get; set; } //Task Hub
        [GatewayTag(93)]
        public short LookAheadTime { get; set; } //Task Hub
        [GatewayTag(94)]
        public short LookAheadTimeOff { get; set; } //Task Hub
        [GatewayTag(95)]
        public short BoomX { get; set; } //Task Hub
        [GatewayTag(96)]
        public short GpsX { get; set; } //Task Hub
        [GatewayTag(97)]
        public short GpsY { get; set; } //Task Hub
        [GatewayTag(98)]
        public short GpsHeight { get; set; } //Task Hub
        [GatewayTag(99)]
        public short CenterX { get; set; } //Task Hub
        [GatewayTag(100)]
        public short DrawbarX { get; set; } //Task Hub
        [GatewayTag(101)]
        public short TrailerX { get; set; } //Task Hub
        [GatewayTag(102)]
        public short TrailerDbx { get; set; } //Task Hub
        [GatewayTag(103)]
        public short Trailer2X { get; set; } //Task Hub
        [GatewayTag(104)]
        public float CompassOffset { get; set; } //Task Hub
        [GatewayTag(105)]
        public short SwayNeutralX { get; set; } //Task Hub
        [GatewayTag(106)]
        public short SwayForwardX { get; set; } //Task Hub
        [GatewayTag(107)]
        public short SwayBackwardX { get; set; } //Task Hub
        [GatewayTag(108)]
        public short SwayHingeY { get; set; } //Task Hub
        [GatewayTag(109)]
        public short SwayDxGain { get; set; } //Task Hub
        [GatewayTag(110)]
        public short SwayDdxGain { get; set; } //Task Hub
        [GatewayTag(111)]
        public byte NozzlePulseFrequencyIndex { get; set; } //Task Hub
        [GatewayTag(112)]
        public byte RateSyncEnabled { get; set; } //Task Hub
        [GatewayTag(114)]
        public byte FlowmeterSenseResistor { get; set; } //Fluid Hub
        [GatewayTag(115)]
        public byte AuxInputPolarity { get; set; } //Task Hub
        [GatewayTag(117)]
        public byte ValveDiagnosticsEnabled { get; set; } //Task Hub
        /// <summary>
        /// The rate 1 block runs over Ids 118 to 131: index, auto flag, change amounts, three
        /// targets, gains, dead band and PWM limits. The rate 2 block at 133 to 139 repeats only
        /// the index, auto flag, change amounts and targets. This class has no separate gain or PWM
        /// limit properties for rate 2.
        /// </summary>
        [GatewayTag(118)]
        public byte SystemRate1Index { get; set; } //Task Hub
        [GatewayTag(119)]
        public byte SystemRate1Auto { get; set; } //Task Hub
        [GatewayTag(120)]
        public float SystemRate1TChange { get; set; } //Task Hub
        [GatewayTag(121)]
        public float SystemRate1MChange { get; set; } //Task Hub
        [GatewayTag(122)]
        public float SystemRate1Target0 { get; set; } //Task Hub
        [GatewayTag(123)]
        public float SystemRate1Target1 { get; set; } //Task Hub
        [GatewayTag(124)]
        public float SystemRate1Target2 { get; set; } //Task Hub
        [GatewayTag(125)]
        public float NvRate1GainP { get; set; } //Task Hub
        [GatewayTag(126)]
        public float NvRate1GainI { get; set; } //Task Hub
        [GatewayTag(127)]
        public float NvRate1GainD { get; set; } //Task Hub
        [GatewayTag(128)]
        public float NvRate1GainK { get; set; } //Task Hub
        [GatewayTag(129)]
        public float NvRate1DeadBand { get; set; } //Task Hub
        [GatewayTag(130)]
        public float PwmMinimumPercentage { get; set; } //Task Hub
        [GatewayTag(131)]
        public float PwmMaximumPercentage { get; set; } //Task Hub
        [GatewayTag(133)]
        public byte SystemRate2Index { get; set; } //Task Hub
        [GatewayTag(134)]
        public byte SystemRate2Auto { get; set; } //Task Hub
        [GatewayTag(135)]
        public float SystemRate2TChange { get; set; } //Task Hub
        [GatewayTag(136)]
        public float SystemRate2MChange { get; set; } //Task Hub
        [GatewayTag(137)]
        public float SystemRate2Target0 { get; set; } //Task Hub
        [GatewayTag(138)]
        public float SystemRate2Target1 { get; set; } //Task Hub
        [GatewayTag(139)]
        public float SystemRate2Target2 { get; set; } //Task Hub

        /// <summary>
        /// The pressure block at Ids 148 to 162 follows the same index, auto, change and
        /// three-target layout as the rate blocks. It adds its own gains, dead band, servo limits
        /// and a servo kick value.
        /// </summary>
        [GatewayTag(148)]
        public byte SystemPressure1Index { get; set; } //Task Hub
        [GatewayTag(149)]
        public byte SystemPressure1Auto { get; set; } //Task Hub
        [GatewayTag(150)]
        public float SystemPressure1TChange { get; set; } //Task Hub
        [GatewayTag(151)]
        public float SystemPressure1MChange { get; set; } //Task Hub
        [GatewayTag(152)]
        public float SystemPressure1Target0 { get; set; } //Task Hub
        [GatewayTag(153)]
        public float SystemPressure1Target1 { get; set; } //Task Hub
        [GatewayTag(154)]
        public float SystemPressure1Target2 { get; set; } //Task Hub
        [GatewayTag(155)]
        public float PressureGainP { get; set; } //Task Hub
        [GatewayTag(156)]
        public float PressureGainI { get; set; } //Task Hub
        [GatewayTag(157)]
        public float PressureGainD { get; set; } //Task Hub
        [GatewayTag(158)]
        public float PressureGainK { get; set; } //Task Hub
        [GatewayTag(159)]
        public float PressureDeadBand { get; set; } //Task Hub
        [GatewayTag(160)]
        public float ServoMinimumPercentage { get; set; } //Task Hub
        [GatewayTag(161)]
        public float ServoMaximumPercentage { get; set; } //Task Hub
        [GatewayTag(162)]
        public float PressureServoKick { get; set; } //Task Hub

        /// <summary>
        /// Area1Counter (Id 181) is declared after ControllerAreaCounter (Id 182). As elsewhere,
        /// lookups go by Id, so this order changes nothing.
        /// </summary>
        [GatewayTag(178)]
        public byte Area1CurrentDisplayed { get; set; } //Task Hub
        [GatewayTag(180)]
        public float Area1Current { get; set; } //Task Hub
        [GatewayTag(182)]
        public float ControllerAreaCounter { get; set; } //Task Hub
        [GatewayTag(181)]
        public float Area1Counter { get; set; } //Task Hub

        //Volume Tank Attributes
        [GatewayTag(192)]
        public byte Tank1CurrentDisplayed { get; set; } //Task Hub
        [GatewayTag(193)]
        public byte Tank1AlarmDisplayed { get; set; } //Task Hub
        [GatewayTag(194)]
        public float Tank1Current { get; set; } //Task Hub
        [GatewayTag(195)]
        public float Tank1Counter { get; set; } //Task Hub
        [GatewayTag(196)]
        public float ControllerVolumeCounter { get; set; } //Task Hub
        [GatewayTag(197)]
        public float Tank1Full { get; set; } //Task Hub
        [GatewayTag(198)]
        public float Tank1AlarmVolume { get; set; } //Task Hub

        /// <summary>
        /// Both are unsigned 16-bit values (0 to 65535). PresetTargetPressure below does not
        /// consult Preset1NumIndex.
        /// </summary>
        [GatewayTag(206)]
        public ushort Preset1NozzleSizeIndex { get; set; } //Preset Menu Item 11
        [GatewayTag(207)]
        public ushort Preset1NumIndex { get; set; } //Preset Menu Item 12
        /// <summary>
        /// The getter returns "Undefined" whenever the backing field is null. Assigning null
        /// therefore brings back "Undefined" on the next read, and through the getter an unset name
        /// cannot be told apart from one explicitly set to "Undefined". The MarshalAs attributes
        /// mark the accessor's return value and value parameter for interop marshalling as
        /// null-terminated ANSI strings; they do not change how the property behaves inside managed
        /// code.
        /// </summary>
        [GatewayTag(208, 0, 1, null, 8)]
        public string BoomPreset1Number1Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number1Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number1Name = value;
        } //Preset Menu Item 13
        /// <summary>
        /// Same pattern as name 1: a null field reads as "Undefined", and the ten names at Ids 208
        /// to 217 differ only in Id and backing field.
        /// </summary>
        [GatewayTag(209, 0, 1, null, 8)]
        public string BoomPreset1Number2Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number2Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number2Name = value;
        } //Preset Menu Item 14
        [GatewayTag(210, 0, 1, null, 8)]
        public string BoomPreset1Number3Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number3Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number3Name = value;
        } //Preset Menu Item 15
        [GatewayTag(211, 0, 1, null, 8)]
        public string BoomPreset1Number4Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number4Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number4Name = value;
        } //Preset Menu Item 16
        [GatewayTag(212, 0, 1, null, 8)]
        public string BoomPreset1Number5Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number5Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number5Name = value;
        } //Preset Menu Item 17
        [GatewayTag(213, 0, 1, null, 8)]
        public string BoomPreset1Number6Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number6Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number6Name = value;
        } //Preset Menu Item 18
        [GatewayTag(214, 0, 1, null, 8)]
        public string BoomPreset1Number7Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number7Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number7Name = value;
        } //Preset Menu Item 19
        [GatewayTag(215, 0, 1, null, 8)]
        public string BoomPreset1Number8Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number8Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number8Name = value;
        } //Preset Menu Item 20
        [GatewayTag(216, 0, 1, null, 8)]
        public string BoomPreset1Number9Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number9Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number9Name = value;
        } //Preset Menu Item 21
        /// <summary>
        /// Tenth and last preset name. PresetNames reads these ten getters in order, so a new name
        /// property must also be added there to appear in that array.
        /// </summary>
        [GatewayTag(217, 0, 1, null, 8)]
        public string BoomPreset1Number10Name
        {
            [return: MarshalAs(UnmanagedType.LPStr)]
            get => boomPreset1Number10Name ?? "Undefined";
            [param: MarshalAs(UnmanagedType.LPStr)]
            set => boomPreset1Number10Name = value;
        } //Preset Menu Item 22


        [GatewayTag(281)]
        public ushort VtUpdateRate { get; set; } //Task Hub
        [GatewayTag(282)]
        public byte DisplaySmooth { get; set; } //Task Hub
        [GatewayTag(283)]
        public byte FactoryReset { get; set; } //Task Hub
        [GatewayTag(284)]
        public byte SoftwareRestart { get; set; } //Task Hub
        /// <summary>
        /// Held as a raw unsigned 32-bit number; this class does not split or format it.
        /// </summary>
        [GatewayTag(288)]
        public uint HubAppVersion { get; set; } //Task Hub
        [GatewayTag(353)]
        public float HourMeter { get; set; } //Virtual Tablet
        [GatewayTag(354)]
        public float SystemVoltage { get; set; } //Task Hub
        [GatewayTag(355)]
        public float ServoCurrent { get; set; } //Task Hub

        /// <summary>
        /// Live status values follow. They use the same tag mechanism as the settings above, so
        /// reflection-based readers and writers treat both groups the same way.
        /// </summary>
        [GatewayTag(370)]
        public byte SystemStatusCurrent { get; set; } //Task Hub
        [GatewayTag(371)]
        public byte SystemStatusColor { get; set; } //Task Hub
        [GatewayTag(373)]
        public byte Pump { get; set; } //Task Hub
        [GatewayTag(374)]
        public byte Boom { get; set; } //Task Hub
        [GatewayTag(375)]
        public byte TurnComp { get; set; } //Task Hub
        [GatewayTag(376)]
        public byte OverlapComp { get; set; } //Overlap
        [GatewayTag(379)]
        public byte KeyFob { get; set; } //Task Hub
        [GatewayTag(382)]
        public float GroundSpeed { get; set; } //Task Hub
        [GatewayTag(384)]
        public float TestSpeed { get; set; } //Task Hub

        [GatewayTag(387)]
        public float SystemRate { get; set; } //Task Hub
        [GatewayTag(389)]
        public byte SystemRate1Color { get; set; } //Task Hub
        [GatewayTag(390)]
        public byte SystemRate1NozzleDc { get; set; } //Task Hub
        /// <summary>
        /// The IncDec and ErrorFm values are signed bytes (range -128 to 127), so unlike the
        /// surrounding byte fields they can hold negative values.
        /// </summary>
        [GatewayTag(391)]
        public sbyte SystemRate1IncDec { get; set; } //Task Hub
        [GatewayTag(392)]
        public sbyte SystemRate1ErrorFm { get; set; } //Task Hub

        [GatewayTag(396)]
        public float SystemRate2 { get; set; } //Task Hub
        [GatewayTag(398)]
        public byte SystemRate2Color { get; set; } //Task Hub
        [GatewayTag(399)]
        public byte SystemRate2NozzleDc { get; set; } //Task Hub
        [GatewayTag(400)]
        public sbyte SystemRate2IncDec { get; set; } //Task Hub
        [GatewayTag(401)]
        public sbyte SystemRate2ErrorFm { get; set; } //Task Hub

        [GatewayTag(405)]
        public float SystemPressure1 { get; set; } //Task Hub
        [GatewayTag(407)]
        public byte SystemPressure1Color { get; set; } //Task Hub
        [GatewayTag(408)]
        public sbyte SystemPressure1PumpDuty { get; set; } //Task Hub
        [GatewayTag(409)]
        public sbyte SystemPressure1IncDec { get; set; } //Task Hub

        /// <summary>
        /// Ten per-preset target pressures at Ids 410 to 419, one float each. PresetTargetPressure
        /// near the end of the class reads only the first of them.
        /// </summary>
        [GatewayTag(410)]
        public float Preset1TargetPressure { get; set; } //Task Hub
        [GatewayTag(411)]
        public float Preset2TargetPressure { get; set; } //Task Hub
        [GatewayTag(412)]
        public float Preset3TargetPressure { get; set; } //Task Hub
        [GatewayTag(413)]
        public float Preset4TargetPressure { get; set; } //Task Hub
        [GatewayTag(414)]
        public float Preset5TargetPressure { get; set; } //Task Hub
        [GatewayTag(415)]
        public float Preset6TargetPressure { get; set; } //Task Hub
        [GatewayTag(416)]
        public float Preset7TargetPressure { get; set; } //Task Hub
        [GatewayTag(417)]
        public float Preset8TargetPressure { get; set; } //Task Hub
        [GatewayTag(418)]
        public float Preset9TargetPressure { get; set; } //Task Hub
        [GatewayTag(419)]
        public float Preset10TargetPressure { get; set; } //Task Hub
        [GatewayTag(420)]
        public float SystemPressure1Sparge { get; set; } //Task Hub

        [GatewayTag(441)]
        public float Area1Lifetime { get; set; } //Task Hub
        [GatewayTag(443)]
        public float Area1Bounded { get; set; } //Task Hub
        [GatewayTag(444)]
        public float Area1Sprayable { get; set; } //Task Hub
        [GatewayTag(445)]
        public float Area1Unsprayed { get; set; } //Task Hub
        [GatewayTag(446)]
        public float Area2Lifetime { get; set; } //Task Hub

        [GatewayTag(451)]
        public float Tank1Lifetime { get; set; } //Task Hub
        [GatewayTag(453)]
        public byte Tank1AlarmPercent { get; set; } //Task Hub
        [GatewayTag(454)]
        public float Tank1Rate { get; set; } //Task Hub
        [GatewayTag(455)]
        public float Tank1ExCtrlRate { get; set; } //Task Hub
        /// <summary>
        /// Array-valued and not allocated by the constructor, so it is null until assigned. Because
        /// its attribute differs from the single-value form, whether it appears in
        /// ArrayedTagsAndProperties depends on the Max and Spacing values that attribute reports.
        /// </summary>
        [GatewayTag(493, 1, 8)]
        public byte[] SoftBoom1Switch { get; set; } //Preset Menu
        [GatewayTag(707)]
        public uint GpsBaudRate { get; set; } //Task Hub
        /// <summary>
        /// Latitude, longitude and position values are stored as 32-bit integers. This class
        /// applies no scaling or conversion to degrees or distances.
        /// </summary>
        [GatewayTag(725)]
        public int GpsLatOrigin { get; set; } //Task Hub
        [GatewayTag(726)]
        public int GpsLongOrigin { get; set; } //Task Hub
        [GatewayTag(727)]
        public int GpsLat { get; set; } //Task Hub
        [GatewayTag(728)]
        public int GpsLong { get; set; } //Task Hub
        [GatewayTag(729)]
        public int GpsPositionNorth { get; set; } //Task Hub
        [GatewayTag(730)]
        public int GpsPositionEast { get; set; } //Task Hub
        [GatewayTag(731)]
        public int HeadingUnitVectorNorth { get; set; } //Task Hub
        [GatewayTag(732)]
        public int HeadingUnitVectorEast { get; set; } //Task Hub
        [GatewayTag(734)]
        public float GpsCog { get; set; } //Task Hub
        [GatewayTag(738)]
        public float CompassCog { get; set; } //Task Hub
        [GatewayTag(753)]
        public int FusionSpeedOverGround { get; set; } //Task Hub
        [GatewayTag(754)]
        public int FusionPositionNorth { get; set; } //Task Hub
        [GatewayTag(755)]
        public int FusionPositionEast { get; set; } //Task Hub
        [GatewayTag(756)]
        public int FusionHeadingVectorNorth { get; set; } //Task Hub
        [GatewayTag(757)]
        public int FusionHeadingVectorEast { get; set; } //Task Hub
        [GatewayTag(759)]
        public sbyte BoomPositionDirection { get; set; } //Task Hub
        [GatewayTag(764)]
        public float BoomPositionCog { get; set; } //Task Hub
        [GatewayTag(767)]
        public int BoomPositionN { get; set; } //Task Hub
        [GatewayTag(768)]
        public int BoomPositionE { get; set; } //Task Hub
        [GatewayTag(769)]
        public int BoomPositionDn { get; set; } //Task Hub
        [GatewayTag(770)]
        public int BoomPositionDe { get; set; } //Task Hub
        [GatewayTag(771)]
        public int BoomPositionRadius { get; set; } //Task Hub
        /// <summary>
        /// Seven OverlapApply words at Ids 772 to 778 and seven OverlapBorder words at 779 to 785,
        /// each an unsigned 32-bit value. They are stored as whole words; no bit is read or set
        /// here.
        /// </summary>
        [GatewayTag(772)]
        public uint OverlapApply0 { get; set; } //Overlap
        [GatewayTag(773)]
        public uint OverlapApply1 { get; set; } //Overlap
        [GatewayTag(774)]
        public uint OverlapApply2 { get; set; } //Overlap
        [GatewayTag(775)]
        public uint OverlapApply3 { get; set; } //Overlap
        [GatewayTag(776)]
        public uint OverlapApply4 { get; set; } //Overlap
        [GatewayTag(777)]
        public uint OverlapApply5 { get; set; } //Overlap
        [GatewayTag(778)]
        public uint OverlapApply6 { get; set; } //Overlap
        [GatewayTag(779)]
        public uint OverlapBorder0 { get; set; } //Overlap
        [GatewayTag(780)]
        public uint OverlapBorder1 { get; set; } //Overlap
        [GatewayTag(781)]
        public uint OverlapBorder2 { get; set; } //Overlap
        [GatewayTag(782)]
        public uint OverlapBorder3 { get; set; } //Overlap
        [GatewayTag(783)]
        public uint OverlapBorder4 { get; set; } //Overlap
        [GatewayTag(784)]
        public uint OverlapBorder5 { get; set; } //Overlap
        [GatewayTag(785)]
        public uint OverlapBorder6 { get; set; } //Overlap
        [GatewayTag(786)]
        public uint HubCoreBits { get; set; } //Task Hub
        [GatewayTag(787)]
        public uint HubCommBits { get; set; } //Task Hub
        [GatewayTag(788)]
        public uint HubSubnetBits { get; set; } //Task Hub
        [GatewayTag(789)]
        public uint HubSectBits { get; set; } //Task Hub
        [GatewayTag(790)]
        public uint SensBits { get; set; } //Task Hub
        [GatewayTag(791)]
        public uint ProcessBits { get; set; } //Task Hub
        [GatewayTag(1010)]
        public uint BoomWidth { get; set; } //Task Hub
        /// <summary>
        /// A byte, so it can hold 0 to 255; the 224 set in the constructor fits. Writing a new
        /// value, including through the tag tables, only stores the number and leaves every
        /// already-allocated nozzle array at its old length.
        /// </summary>
        [GatewayTag(1011)]
        public byte NozzleMax { get; set; } //Task Hub
        /// <summary>
        /// The per-nozzle array tags pass the string "NozzleMax", which matches the name of the
        /// property above. Several of these arrays are not allocated by the constructor and remain
        /// null until assigned.
        /// </summary>
        [GatewayTag(1041, 71, 224, "NozzleMax")]
        public byte[] NozzleVcmCh { get; set; } //Task Hub
        [GatewayTag(1042, 71, 224, "NozzleMax")]
        public byte[] NozzleVcmIdx { get; set; } //Task Hub
        [GatewayTag(1043, 71, 224, "NozzleMax")]
        public byte[] NozzleVcmAdr { get; set; } //Task Hub
        [GatewayTag(1044, 71, 224, "NozzleMax")]
        public byte[] NozzleVcmPos { get; set; } //Task Hub
        [GatewayTag(1045, 71, 224, "NozzleMax")]
        public byte[] NozzleBoomCh { get; set; } //Task Hub
        [GatewayTag(1046, 71, 224, "NozzleMax")]
        public byte[] NozzleAuxCh { get; set; } //Task Hub
        [GatewayTag(1047, 71, 224, "NozzleMax")]
        public ushort[] NozzleValveSize { get; set; } //Task Hub
        [GatewayTag(1049, 71, 224, "NozzleMax")]
        public byte[] NozzleExtra { get; set; } //Task Hub
        [GatewayTag(1050, 71, 224, "NozzleMax")]
        public short[] NozzleLocX { get; set; } //Task Hub
        [GatewayTag(1051, 71, 224, "NozzleMax")]
        public int[] NozzleLocY { get; set; } //Task Hub
        [GatewayTag(1052, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset0FlowGain { get; set; } //Task Hub
        [GatewayTag(1053, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset0Rank { get; set; } //Task Hub
        [GatewayTag(1054, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset0NozzleSize { get; set; } //Task Hub
        [GatewayTag(1055, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset1FlowGain { get; set; } //Task Hub
        [GatewayTag(1056, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset1Rank { get; set; } //Task Hub
        [GatewayTag(1057, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset1NozzleSize { get; set; } //Task Hub
        [GatewayTag(1058, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset2FlowGain { get; set; } //Task Hub
        [GatewayTag(1059, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset2Rank { get; set; } //Task Hub
        [GatewayTag(1060, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset2NozzleSize { get; set; } //Task Hub
        [GatewayTag(1061, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset3FlowGain { get; set; } //Task Hub
        [GatewayTag(1062, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset3Rank { get; set; } //Task Hub
        [GatewayTag(1063, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset3NozzleSize { get; set; } //Task Hub
        [GatewayTag(1064, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset4FlowGain { get; set; } //Task Hub
        [GatewayTag(1065, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset4Rank { get; set; } //Task Hub
        [GatewayTag(1066, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset4NozzleSize { get; set; } //Task Hub
        [GatewayTag(1067, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset5FlowGain { get; set; } //Task Hub
        [GatewayTag(1068, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset5Rank { get; set; } //Task Hub
        [GatewayTag(1069, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset5NozzleSize { get; set; } //Task Hub
        [GatewayTag(1070, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset6FlowGain { get; set; } //Task Hub
        [GatewayTag(1071, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset6Rank { get; set; } //Task Hub
        [GatewayTag(1072, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset6NozzleSize { get; set; } //Task Hub
        [GatewayTag(1073, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset7FlowGain { get; set; } //Task Hub
        [GatewayTag(1074, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset7Rank { get; set; } //Task Hub
        [GatewayTag(1075, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset7NozzleSize { get; set; } //Task Hub
        [GatewayTag(1076, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset8FlowGain { get; set; } //Task Hub
        [GatewayTag(1077, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset8Rank { get; set; } //Task Hub
        [GatewayTag(1078, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset8NozzleSize { get; set; } //Task Hub
        [GatewayTag(1079, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset9FlowGain { get; set; } //Task Hub
        [GatewayTag(1080, 71, 224, "NozzleMax")]
        public byte[] NozzlePreset9Rank { get; set; } //Task Hub
        [GatewayTag(1081, 71, 224, "NozzleMax")]
        public ushort[] NozzlePreset9NozzleSize { get; set; } //Task Hub
        /// <summary>
        /// NozzleSpeed is allocated by the constructor, so on a newly constructed instance it holds
        /// 224 zeros.
        /// </summary>
        [GatewayTag(1085, 71, 224, "NozzleMax")]
        public uint[] NozzleSpeed { get; set; } //Task Hub
        [GatewayTag(1086, 71, 224, "NozzleMax")]
        public uint[] NozzleAASpeed { get; set; } //Task Hub
        [GatewayTag(1087, 71, 224, "NozzleMax")]
        public ushort[] NozzleWidth { get; set; } //Task Hub
        [GatewayTag(1092, 71, 224, "NozzleMax")]
        public byte[] NozzleVtCh { get; set; } //Task Hub
        [GatewayTag(1093, 71, 224, "NozzleMax")]
        public byte[] NozzleForceOn { get; set; } //Task Hub
        [GatewayTag(1097, 71, 224, "NozzleMax")]
        public byte[] NozzleDutyCycle { get; set; } //Task Hub
        [GatewayTag(1098, 71, 224, "NozzleMax")]
        public byte[] NozzleAADutyCycle { get; set; } //Task Hub
        [GatewayTag(1101, 71, 224, "NozzleMax")]
        public byte[] NozzleErrorCode { get; set; } //Task Hub
        [GatewayTag(1104, 71, 224, "NozzleMax")]
        public ushort[] NozzleFlowRate { get; set; } //Task Hub
        [GatewayTag(1105, 71, 224, "NozzleMax")]
        public ushort[] NozzleAAFlowRate { get; set; } //Task Hub
        [GatewayTag(1106, 71, 224, "NozzleMax")]
        public ushort[] NozzlePressure { get; set; } //Task Hub
        [GatewayTag(1107, 71, 224, "NozzleMax")]
        public ushort[] NozzleAAPressure { get; set; } //Task Hub
        [GatewayTag(1108, 71, 224, "NozzleMax")]
        public uint[] NozzleAppRate { get; set; } //Task Hub
        [GatewayTag(1109, 71, 224, "NozzleMax")]
        public uint[] NozzleAAAppRate { get; set; } //Task Hub
        /// <summary>
        /// Ids in this Vcm block are not in ascending order; for example, 32926 is declared before
        /// 32910. Lookups are keyed by Id, so this has no effect. None of these arrays is allocated
        /// by the constructor, so each is null until assigned.
        /// </summary>
        [GatewayTag(32887, 222, 8)]
        public ushort[] Vcm0ValveBitMap { get; set; } //Task Hub
        [GatewayTag(32903, 222, 8)]
        public byte[] Vcm0SetupFlag { get; set; } //Task Hub
        [GatewayTag(32926, 222, 8)]
        public byte[] Vcm1SetupFlag { get; set; } //Task Hub
        [GatewayTag(32910, 222, 8)]
        public ushort[] Vcm1ValveBitMap { get; set; } //Task Hub
        [GatewayTag(32882, 222, 8)]
        public uint[] Vcm0SerialNumber { get; set; } //Task Hub
        [GatewayTag(32883, 222, 8)]
        public byte[] Vcm0CanAddresses { get; set; } //Task Hub
        [GatewayTag(32884, 222, 8)]
        public byte[] Vcm0ModuleNum { get; set; } //Task Hub
        [GatewayTag(32892, 222, 8)]
        public uint[] VcmCapstanSn { get; set; } //Task Hub
        [GatewayTag(32905, 222, 8)]
        public uint[] Vcm1SerialNumber { get; set; } //Task Hub
        [GatewayTag(33077, 222, 7)]
        public ushort[] BoomAAPressure { get; set; } //Task Hub
        [GatewayTag(34670)]
        public byte PumpDefault { get; set; } //Task Hub
        [GatewayTag(34671)]
        public byte DisplayRateOrDutyCycle { get; set; } //Task Hub
        [GatewayTag(34672)]
        public byte PumpRecirculation { get; set; } //Task Hub
        /// <summary>
        /// ConnectedToSwathPro below derives its value from this byte on every read.
        /// </summary>
        [GatewayTag(34673)]
        public byte HardwareMode { get; set; } //Task Hub
        [GatewayTag(34674)]
        public byte StartupDone { get; set; } //Task Hub
        [GatewayTag(34677)]
        public byte RecirculationValve { get; set; } //Task Hub
        /// <summary>
        /// OnLookAheadTime carries a GatewayTag, but its partner OffLookAheadTime carries only
        /// LocalTag. As a result, only the On value appears in Tags, and the Off value is listed
        /// only in LocalProperties. Both are separate properties from LookAheadTime and
        /// LookAheadTimeOff at Ids 93 and 94.
        /// </summary>
        [GatewayTag(35515)]
        public short OnLookAheadTime { get; set; } //Task Hub
        [LocalTag()]
        public short OffLookAheadTime { get; set; } //Task Hub
        [GatewayTag(35517)]
        public byte CycleBoomValves { get; set; } //Task Hub
        [GatewayTag(35518)]
        public byte NH3Cooler { get; set; } //Task Hub

        [GatewayTag(35519)]
        public byte ZeroSpeedSpray { get; set; } //Task Hub
        [GatewayTag(35521)]
        public float FlowmeterFrequency { get; set; } //Task Hub

        /// <summary>
        /// Recomputed on each read from HardwareMode and stores nothing of its own. For example,
        /// HardwareMode 10 gives true, and 9 or 0 gives false. It has no setter, so a caller
        /// writing through LocalProperties must skip it.
        /// </summary>
        [LocalTag]
        public bool ConnectedToSwathPro => HardwareMode == 10;

        /// <summary>
        /// Always returns Preset1TargetPressure. Preset1NumIndex and the nine other preset
        /// pressures are not consulted, so changing them does not change this value. It is
        /// read-only.
        /// </summary>
        [LocalTag]
        public float PresetTargetPressure => Preset1TargetPressure;
        /// <summary>
        /// Uses 0 in the backing field to mean "not set". On a new instance the field is 0, so the
        /// first read stores 1.0 and returns it. Setting 0 makes the next read return 1.0 again,
        /// while setting 2.5 reads back as 2.5. Negative values and NaN are not equal to 0, so they
        /// pass through unchanged. A read can therefore change state.
        /// </summary>
        [LocalTag]
        public double Zoom
        {
            get
            {
                if (currentZoom == 0)
                    currentZoom = 1.0;
                return currentZoom;
            }
            set => currentZoom = value;
        }
        /// <summary>
        /// Returns the same three fixed strings in a new array on every read. The result does not
        /// depend on any tag value or instance field.
        /// </summary>
        [LocalTag]
        public string[] HubAlarms => new[]
        {
            "First Test Alarm",
            "Second Test Alarm",
            "Third Test Alarm in Alarms Array For Longer Strings And Even More Length Tahn there weas before this long line."
        };
        /// <summary>
        /// These view-level flags and setpoints carry only LocalTag, so they live only on this
        /// object and are reachable by reflection through LocalProperties.
        /// </summary>
        [LocalTag]
        public bool ColorKeySprayed { get; set; }
        [LocalTag]
        public int LeftSetpoint { get; set; }
        [LocalTag]
        public int RightSetpoint { get; set; }
        [LocalTag]
        public bool DashGraphVisible { get; set; }
        [LocalTag]
        public bool MapResized { get; set; }
        private const int NumberOfBoomsInUse = 8;
        /// <summary>
        /// Backing field for Preset1Extras; it can hold null.
        /// </summary>
        private string preset1Extras;
        /// <summary>
        /// These ten fields hold the raw preset names, including null. Only the
        /// BoomPreset1NumberNName getters turn null into "Undefined".
        /// </summary>
        private string boomPreset1Number1Name;
        private string boomPreset1Number2Name;
        private string boomPreset1Number3Name;
        private string boomPreset1Number4Name;
        private string boomPreset1Number5Name;
        private string boomPreset1Number6Name;
        private string boomPreset1Number7Name;
        private string boomPreset1Number8Name;
        private string boomPreset1Number9Name;
        private string boomPreset1Number10Name;
        /// <summary>
        /// A value of 0 means unset; the Zoom getter replaces it with 1.0 on first read.
        /// </summary>
        private double currentZoom;

        /// <summary>
        /// A public field rather than a property, so Type.GetProperties ignores it and it appears
        /// in none of the reflection tables. Formatter-based serialization still stores it, because
        /// it is an instance field.
        /// </summary>
        public bool secondarysConfigured = false;

        /// <summary>
        /// These three dictionaries and DynamicTagsAndProperties below are static and mutable. They
        /// start empty, this class never adds entries, and every instance in the process shares
        /// whatever another caller puts in them.
        /// </summary>
        public static Dictionary<GatewayTag, Type> ReverseTypeLookup { get; } = new Dictionary<GatewayTag, Type>();
        public static Dictionary<GatewayTag, PropertyInfo> ReverseArrayLookup { get; } = new Dictionary<GatewayTag, PropertyInfo>();
        public static Dictionary<GatewayTag, int> ReverseArrayIndexLookup { get; } = new Dictionary<GatewayTag, int>();
        //Lookup of dynamically built indexed tag data by array index and index
        public static Dictionary<ushort, (Array, int)> DynamicTagsAndProperties { get; } =
            new Dictionary<ushort, (Array, int)>();

        /// <summary>
        /// Built once, when the type is first used, from every public property that has a
        /// GatewayTag reporting Max equal to 1; entries are keyed by the attribute's Id. If two
        /// such properties share an Id with differing attribute values, ToImmutableDictionary
        /// throws; the failure surfaces as a TypeInitializationException, and GatewayState then
        /// cannot be used in that process. GetProperties also returns the static tables, but they
        /// carry no GatewayTag, so the null check drops them.
        /// </summary>
        public static IReadOnlyDictionary<ushort, GatewayTag> Tags { get; } = typeof(GatewayState)
            .GetProperties()
            .Select(t => t.GetCustomAttribute<GatewayTag>())
            .Where(t => t != null && t.Max == 1)
            .ToImmutableDictionary(k => k.Id, v => v);

        /// <summary>
        /// Uses the same filter as Tags, but keys each property by its attribute object.
        /// GetCustomAttribute creates a new attribute object on each call, so the keys here are
        /// different objects from the values in Tags. Using a Tags value to look up a property here
        /// therefore depends on value equality of the attribute; by default, Attribute compares
        /// instance fields.
        /// </summary>
        public static IReadOnlyDictionary<GatewayTag, PropertyInfo> TagsAndProperties { get; } = typeof(GatewayState)
            .GetProperties()
            .Select(p => (p, p.GetCustomAttribute<GatewayTag>()))
            .Where(p => p.Item2 != null)
            .Where(p => p.Item2.Max == 1)
            .ToImmutableDictionary(k => k.Item2, v => v.Item1);

        /// <summary>
        /// Keeps only attributes with Max greater than 1 and Spacing greater than 0. A GatewayTag
        /// with Max greater than 1 but Spacing of 0 or less, or with Max below 1, appears neither
        /// here nor in Tags, so tag lookups cannot reach its property.
        /// </summary>
        public static IReadOnlyDictionary<GatewayTag, PropertyInfo> ArrayedTagsAndProperties { get; } = typeof(GatewayState)
            .GetProperties()
            .Select(p => (p, p.GetCustomAttribute<GatewayTag>()))
            .Where(p => p.Item2 != null)
            .Where(p => p.Item2.Max > 1 && p.Item2.Spacing > 0)
            .ToImmutableDictionary(k => k.Item2, v => v.Item1);

        /// <summary>
        /// Lists every LocalTag property, including read-only ones such as PresetNames,
        /// ConnectedToSwathPro, PresetTargetPressure and HubAlarms. Check CanWrite before calling
        /// SetValue on an entry. The list order is whatever GetProperties returns, and .NET does
        /// not guarantee that to match declaration order.
        /// </summary>
        public static IReadOnlyCollection<PropertyInfo> LocalProperties { get; } = typeof(GatewayState)
            .GetProperties()
            .Select(p => (p, p.GetCustomAttribute<LocalTag>()))
            .Where(p => p.Item2 != null)
            .Select(p => p.Item1)
            .ToImmutableList();

        /// <summary>
        /// Maps each single-value gateway property's name to its PropertyInfo, using the default
        /// case-sensitive comparer. For example, "GroundSpeed" finds its property and "groundspeed"
        /// does not. The table is exposed as IDictionary but backed by an ImmutableDictionary, so
        /// Add, Remove or assignment through the indexer throws NotSupportedException.
        /// </summary>
        public static IDictionary<string, PropertyInfo> PropertyNameDictionary { get; } = typeof(GatewayState)
            .GetProperties()
            .Select(p => (p, p.GetCustomAttribute<GatewayTag>()))
            .Where(p => p.Item2 != null)
            .Where(p => p.Item2.Max == 1)
            .ToImmutableDictionary(p => p.Item1.Name, p => p.Item1);
    }
}
