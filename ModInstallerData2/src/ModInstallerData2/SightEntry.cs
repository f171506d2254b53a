/*
 * A plain holder for one sight. Every editable value has a Default twin of the same type, so the
 * two can be compared field by field, and Edited holds a gradient brush for display. Nothing here
 * compares, checks or fills any field.
 */
using System.Windows.Media;

namespace ModInstallerData2
{
    /// <summary>One sight of the sight editor: its values and the defaults read from the game.</summary>
    public class SightEntry
    {
        public int ID { get; set; }
        public string ArchetypeFile { get; set; }
        public string FromDatFile { get; set; }
        public string Name { get; set; }
        public float ZoomFOV { get; set; }
        public float ZoomFOV2X { get; set; }
        public float ZoomNearFOV { get; set; }
        public float ZoomNearFOV2X { get; set; }
        /// <summary>
        /// HoldBreath and CanSwitch are ints rather than bools, and so are their Default twins.
        /// </summary>
        public int HoldBreath { get; set; }
        public int CanSwitch { get; set; }
        public float LookSpeedMultiplierIronsight { get; set; }
        public float LookSpeedMultiplierIronsightMouse { get; set; }
        public float DefaultZoomFOV { get; set; }
        public float DefaultZoomFOV2X { get; set; }
        public float DefaultZoomNearFOV { get; set; }
        public float DefaultZoomNearFOV2X { get; set; }
        public int DefaultHoldBreath { get; set; }
        public int DefaultCanSwitch { get; set; }
        public float DefaultLookSpeedMultiplierIronsight { get; set; }
        public float DefaultLookSpeedMultiplierIronsightMouse { get; set; }
        public LinearGradientBrush Edited { get; set; }
    }
}
