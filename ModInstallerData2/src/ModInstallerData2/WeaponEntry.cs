/*
 * Holds one weapon's tunable stats as mutable properties, each paired with a Default counterpart,
 * plus a WPF Visibility and a gradient brush for its display.
 */
using System.Windows;
using System.Windows.Media;

namespace ModInstallerData2
{
    public class WeaponEntry
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public float FireRate { get; set; }
        public int MagSize { get; set; }
        public int MagSizeExtended { get; set; }
        public float Damage { get; set; }
        public float DamageSpecial { get; set; }
        public float NearFOV { get; set; }
        public float UseBulletPhysic { get; set; }
        public float BulletSpeed { get; set; }
        public float BulletGravity { get; set; }
        public float BulletDropDistance { get; set; }
        /// <summary>
        /// Each Default property mirrors the same-named stat above. The class keeps no link between
        /// them, so whatever fills an entry must set both and compare them itself.
        /// </summary>
        public float FireRateDefault { get; set; }
        public int MagSizeDefault { get; set; }
        public int MagSizeExtendedDefault { get; set; }
        public float DamageDefault { get; set; }
        public float DamageSpecialDefault { get; set; }
        public float NearFOVDefault { get; set; }
        public float UseBulletPhysicDefault { get; set; }
        public float BulletSpeedDefault { get; set; }
        public float BulletGravityDefault { get; set; }
        public float BulletDropDistanceDefault { get; set; }
        public string MagSizeExtendedParent { get; set; }
        public Visibility Visible { get; set; }
        public LinearGradientBrush Edited { get; set; }
    }
}
