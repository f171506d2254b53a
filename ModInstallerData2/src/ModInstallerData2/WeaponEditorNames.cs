/*
 * Maps a weaponproperties: identifier string to a readable weapon label through one switch over
 * lowercased text, and returns the input unchanged when no case matches. The class keeps no
 * fields, so each call depends only on its argument and calls can come in any order. Keys are
 * dot-separated paths, and many are a shorter key with extra segments appended. Each such form is
 * its own case, so a variant gets its own label only when its full text is listed. The comments
 * inside the switch group cases for reading and do not change matching.
 */
using System;

namespace ModInstallerData2
{
    internal class WeaponEditorNames
    {
        /// <summary>
        /// Returns the label for a known identifier, or else the argument itself in its original
        /// casing; for example "WeaponProperties:Foo" comes back as "WeaponProperties:Foo". A null
        /// argument throws NullReferenceException at the ToLowerInvariant call before any matching
        /// starts. An empty string falls through to the default and comes back empty.
        /// </summary>
        public static string GetWeaponName(string nomadPropertyName)
        {
            // Lowercasing with the invariant culture keeps matching independent of the machine's
            // culture. Every case label is written in lowercase, so
            // "WeaponProperties:FCX.Pistols.D50" becomes "weaponproperties:fcx.pistols.d50" and
            // matches the D50 case. A label written with any uppercase letter could never match.
            // C# rejects duplicate labels at compile time, so each key can appear only once.
            switch (nomadPropertyName.ToLowerInvariant())
            {
                // Matching compares the whole string, so a key with a suffix such as ._prst is a
                // separate entry from its base. This one gives the quoted variant label, while
                // plain weaponproperties:fcx.rifles.sa-50 is matched further down and yields
                // SA-50.
                case "weaponproperties:fcx.rifles.sa-50._prst":
                    return "SA-50 \"FREE STATE\"";
                case "weaponproperties:fcx.launchers.m-79._prst":
                    return "M-79 \"SHARK SHOOTER\"";
                // This key extends the ._liveevent_shovel key further down, which yields SHOVEL
                // LAUNCHER. The extra _alt segment selects a different label, and neither key
                // matches the other's text.
                case "weaponproperties:fcx.rpg.rpg-7_modern._liveevent_shovel._liveevent_shovel_alt":
                    return "Shovel Launcher \"Big Farma\"";
                // Suffix variants of one base are independent entries: ._prst1 here and ._prst2
                // further down give different AR-C labels. An unlisted suffix such as ._prst3
                // would fall to the default and come back unchanged.
                case "weaponproperties:fcx.rifles.ar-c._prst1":
                    return "AR-C \"STARS 'N STRIPES\"";
                case "weaponproperties:fcx.pistols.d50":
                    return "D50";
                case "weaponproperties:fcx.pistols.1911.extended._prst":
                    return "1911 Extended \"Golden Aerie\"";
                // This 1887 base key uses the fc3 prefix, while its variants further down use
                // fcx.shotguns.1887. An input of weaponproperties:fcx.shotguns.1887 on its own has
                // no case and is returned as given.
                case "weaponproperties:fc3.1887":
                    return "1887";
                case "weaponproperties:fcx.rifles.bp2":
                    return "BP-2";
                case "weaponproperties:fcx.smgs.v45_acp":
                    return "VECTOR.45 ACP";
                // Bamboo stick and M60-V each have two keys: the one ending in a postlaunch
                // segment gets the plain label, and the shorter one gets the (HoD) label. For M-16
                // and SVD the plain label belongs to the bare postlaunch key, and the (HoD) label
                // to the same key with ._dlcv appended.
                case "weaponproperties:melee.onehanded.dlcv_bamboostick.dlcv_bamboostick_postlaunch":
                    return "Bamboo stick";
                case "weaponproperties:fcx.rifles.postlaunch_m16a1":
                    return "M-16";
                case "weaponproperties:fcx.rifles.postlaunch_svd":
                    return "SVD";
                case "weaponproperties:fcx.lmg.m60e4.dlcv_m60vn.postlaunch_m60-v":
                    return "M60-V";
                // Sits among the dlcv entries but extends the mp5sd key further down, which yields
                // plain MP5SD.
                case "weaponproperties:fcx.smgs.mp5.mp5sd.mp5sd_live_01":
                    return "MP5SD \"Hours of Darkness\"";
                case "weaponproperties:melee.onehanded.dlcv_bamboostick":
                    return "Bamboo stick (HoD)";
                case "weaponproperties:fcx.rifles.postlaunch_m16a1._dlcv":
                    return "M-16 (HoD)";
                case "weaponproperties:fcx.rifles.postlaunch_svd._dlcv":
                    return "SVD (HoD)";
                case "weaponproperties:fcx.lmg.m60e4.dlcv_m60vn":
                    return "M60-V (HoD)";

                // Each of the seven keys in this group is a key from the next group with one more
                // segment ending in _postlaunch appended. The longer form gets the bare label and
                // the shorter form the same label with (LoM) added. For example,
                // ...blasterpistol_upgraded_b maps to NUT HUGGER (LoM), while
                // ...blasterpistol_upgraded_b.dlc_mars_blasterpistol_b_postlaunch maps to NUT
                // HUGGER.
                case "weaponproperties:fcx.lasers.dlc_mars_phaserpistol_basic.dlc_mars_phaserpistol_upgraded_a.dlc_mars_phaserpistol_a_postlaunch":
                    return "TAZER SPAZER ANNIHILAZER";
                case "weaponproperties:fcx.dlc_m.dlc_mars_blasterpistol_basic.dlc_mars_blasterpistol_upgraded_a.dlc_mars_blasterpistol_a_postlaunch":
                    return "THE OBLITERATORRRR";
                case "weaponproperties:fcx.dlc_m.dlc_mars_blasterpistol_basic.dlc_mars_blasterpistol_upgraded_b.dlc_mars_blasterpistol_b_postlaunch":
                    return "NUT HUGGER";
                // Nothing is inferred from the middle of a key, so this entry is unrelated to the
                // AK-47 entries that share its fcx.rifles.ak47 beginning.
                case "weaponproperties:fcx.rifles.ak47.dlc_mars_blastershotgun_basic.dlc_mars_blastershotgun_upgraded_a.dlc_mars_blastershotgun_a_postlaunch":
                    return "BULLDOZER";
                case "weaponproperties:fcx.rifles.ak47.dlc_mars_blastershotgun_basic.dlc_mars_blastershotgun_upgraded_b.dlc_mars_blastershotgun_b_postlaunch":
                    return "HELLFIRE";
                case "weaponproperties:fcx.rifles.ak47.dlc_mars_blasterrifle_basic.dlc_mars_blasterrifle_upgraded_a.dlc_mars_blasterrifle_a_postlaunch":
                    return "NERVE REAPER";
                case "weaponproperties:fcx.rifles.ak47.dlc_mars_blasterrifle_basic.dlc_mars_blasterrifle_upgraded_b.dlc_mars_blasterrifle_b_postlaunch":
                    return "GRAPE POPPER";
                
                // Dropping the trailing _postlaunch segment from any key in the group above lands
                // in this group. A key in neither form falls through to the default.
                case "weaponproperties:fcx.lasers.dlc_mars_phaserpistol_basic.dlc_mars_phaserpistol_upgraded_a":
                    return "TAZER SPAZER ANNIHILAZER (LoM)";
                case "weaponproperties:fcx.dlc_m.dlc_mars_blasterpistol_basic.dlc_mars_blasterpistol_upgraded_a":
                    return "THE OBLITERATORRRR (LoM)";
                case "weaponproperties:fcx.dlc_m.dlc_mars_blasterpistol_basic.dlc_mars_blasterpistol_upgraded_b":
                    return "NUT HUGGER (LoM)";
                case "weaponproperties:fcx.rifles.ak47.dlc_mars_blastershotgun_basic.dlc_mars_blastershotgun_upgraded_a":
                    return "BULLDOZER (LoM)";
                case "weaponproperties:fcx.rifles.ak47.dlc_mars_blastershotgun_basic.dlc_mars_blastershotgun_upgraded_b":
                    return "HELLFIRE (LoM)";
                case "weaponproperties:fcx.rifles.ak47.dlc_mars_blasterrifle_basic.dlc_mars_blasterrifle_upgraded_a":
                    return "NERVE REAPER (LoM)";
                case "weaponproperties:fcx.rifles.ak47.dlc_mars_blasterrifle_basic.dlc_mars_blasterrifle_upgraded_b":
                    return "GRAPE POPPER (LoM)";
                
                // The plain bz19 key here and the ._zombie key below return different labels, BZ19
                // and BOYLE-ING POINT, because each full string is its own case.
                case "weaponproperties:fcx.pistols.6p9":
                    return "6P9";
                case "weaponproperties:fcx.smgs.bz19":
                    return "BZ19";
                // The ._zombie entries rename existing bases: melee.onehanded.shovel._zombie gives
                // SHOVEL OF THE DEAD, the bare shovel key further down gives SHOVEL, and its
                // ._prst form gives OPTIMISM.
                case "weaponproperties:melee.onehanded.shovel._zombie":
                    return "SHOVEL OF THE DEAD";
                // This label contains a typographic apostrophe rather than an ASCII one and is
                // returned exactly as written, so any comparison against it must use the same
                // character.
                case "weaponproperties:fcx.revolver44magnum.barrel_02_long._zombie":
                    return "O’BANNON HAND CANNON";
                case "weaponproperties:fcx.shotguns.spas-12._zombie":
                    return "BOOM ON A STICK";
                case "weaponproperties:fcx.smgs.bz19._zombie":
                    return "BOYLE-ING POINT";
                // The zombie AK key hangs off ak47_modern. An input of
                // weaponproperties:fcx.rifles.ak47._zombie, without that segment, has no case and
                // comes back unchanged.
                case "weaponproperties:fcx.rifles.ak47.ak47_modern._zombie":
                    return "THE BRAINDEADER";
                case "weaponproperties:fcx.rifles.bp2._zombie":
                    return "THE DE-ANIMATOR";
                case "weaponproperties:fcx.rifles.sa-50._zombie":
                    return "ALL ROADS LEAD TO ROMERO";
                
                // Melee keys start with melee. rather than fcx. The pipe keys here use
                // pipe_01.pipe_0N, while the tiered ones later use pipe.0N_..., and the two forms
                // never match each other.
                case "weaponproperties:melee.onehanded.shovel":
                    return "SHOVEL";
                case "weaponproperties:melee.onehanded.pipe_01.pipe_02":
                    return "SOCKET PIPE";
                case "weaponproperties:melee.onehanded.pipe_01.pipe_03":
                    return "BOLTED PIPE";
                case "weaponproperties:melee.onehanded.baseballbat":
                    return "BASEBALL BAT";
                // Bat variants extend the baseballbat key with a further segment. Each form,
                // including baseballbat_live_01 and _live_03 below, must be listed in full to get
                // its own label.
                case "weaponproperties:melee.onehanded.baseballbat.baseballbat_aluminum":
                    return "ALUMINIUM BAT";
                case "weaponproperties:melee.onehanded.baseballbat.baseballbat_spiked":
                    return "SPIKED BAT";
                // brassknuckles sits under melee.fist instead of melee.onehanded, so the whole
                // path must match, not just the last segment.
                case "weaponproperties:melee.fist.brassknuckles":
                    return "BRASS KNUCKLES";
                
                case "weaponproperties:melee.onehanded.paddle._prst":
                    return "WHACK!";
                case "weaponproperties:melee.onehanded.shovel._prst":
                    return "OPTIMISM";
                case "weaponproperties:melee.onehanded.baseballbat.baseballbat_live_03":
                    return "WISDOM";
                case "weaponproperties:melee.onehanded.baseballbat.baseballbat_live_01":
                    return "Tooth and Nail";
                // Base keys and their variants are interleaved from here on. Case order does not
                // affect the result, because a string switch matches exactly one label or none.
                case "weaponproperties:fcx.pistols.1911":
                    return "1911";
                case "weaponproperties:fcx.revolver44magnum":
                    return ".44 MAGNUM";
                case "weaponproperties:fcx.autopistols.smg-11":
                    return "SMG-11";
                case "weaponproperties:fcx.pistols.p226":
                    return "P226";
                case "weaponproperties:fcx.autopistols.skorpion":
                    return "SKORPION";
                // The .44 MAGNUM entries differ only in the barrel segment: barrel_01_long gives
                // .44 MAGNUM L, barrel_02_long the SIXER label and barrel_03_long the CANNON
                // label. The _zombie and 06_rare_44mag_ulc extensions of those barrels have their
                // own cases elsewhere.
                case "weaponproperties:fcx.revolver44magnum.barrel_01_long":
                    return ".44 MAGNUM L";
                case "weaponproperties:fcx.autopistols.a-99":
                    return "A-99";
                case "weaponproperties:fcx.revolver44magnum.barrel_02_long":
                    return ".44 MAGNUM \"SIXER\"";
                case "weaponproperties:fcx.shotguns.d2":
                    return "D2";
                case "weaponproperties:fcx.launchers.m-79":
                    return "M-79";
                case "weaponproperties:fcx.revolver44magnum.barrel_03_long":
                    return ".44 MAGNUM \"CANNON\"";
                case "weaponproperties:fcx.pistols.m9":
                    return "M9";
                case "weaponproperties:fcx.pistols.m9.m9_liveevent":
                    return "M9 \"Red Flag\"";
                // P08 has three separate entries, the bare p08_classic, its ._liveevent suffix and
                // its .p08_extended suffix, each mapping to its own label.
                case "weaponproperties:fcx.pistols.p08_classic":
                    return "P08";
                case "weaponproperties:fcx.pistols.p08_classic._liveevent":
                    return "P08 \"PASTEL POWER\"";
                case "weaponproperties:fcx.pistols.p08_classic.p08_extended":
                    return "P08-L";
                case "weaponproperties:fcx.pistols.d50.d50_liveevent":
                    return "D50 \"Sovereign\"";
                case "weaponproperties:fcx.pistols.1911._prst":
                    return "1911 \"THE SHARK\"";
                case "weaponproperties:fcx.pistols.1911._prst2":
                    return "1911 \"TOASTER\"";
                case "weaponproperties:fcx.pistols.1911.1911_ulc_doomsday":
                    return "1911 \"Doomsday Prepper\"";
                case "weaponproperties:fcx.pistols.p226._prst":
                    return "P226 \"AMENDMENT 2\"";
                case "weaponproperties:fcx.autopistols.skorpion._prst":
                    return "Skorpion \"Big Spender\"";
                case "weaponproperties:fcx.autopistols.a-99.a99_liveevent_02":
                    return "A-99 \"OVERGROWTH\"";
                case "weaponproperties:fcx.autopistols.a-99.a99_liveevent":
                    return "A-99 \"BLOOD AND BONE\"";
                case "weaponproperties:fcx.shotguns.d2.sineater":
                    return "D2 \"Sin Eater\"";
                case "weaponproperties:fcx.shotguns.d2.d2_ulc_outlaw":
                    return "D2 \"Outlaw\"";
                // m133_modern_barrelshort extends m133_modern, which extends m133. Each step of
                // that chain is a separate case, yielding M133, M133 M and M133 MS in turn.
                case "weaponproperties:fcx.shotguns.m133":
                    return "M133";
                case "weaponproperties:fcx.shotguns.m133.m133_modern":
                    return "M133 M";
                case "weaponproperties:fcx.shotguns.sbs":
                    return "SBS";
                case "weaponproperties:fcx.shotguns.spas-12":
                    return "SPAS-12";
                case "weaponproperties:fcx.shotguns.m133.m133_modern.m133_modern_barrelshort":
                    return "M133 MS";
                case "weaponproperties:fcx.shotguns.1887.1887_liveevent":
                    return "1887 \"ARCADE WEST\"";
                case "weaponproperties:fcx.shotguns.1887.1887_modern":
                    return "1887-T";
                case "weaponproperties:fcx.shotguns.m133._prst":
                    return "M133 \"THE GRAND SLAM\"";
                case "weaponproperties:fcx.shotguns.sbs._prst":
                    return "SBS \"THE FARMHAND\"";
                case "weaponproperties:fcx.shotguns.spas-12._prst":
                    return "SPAS-12 \"FLAMEOUT\"";
                case "weaponproperties:fcx.smgs.mp5":
                    return "MP5";
                case "weaponproperties:fcx.smgs.mp40":
                    return "MP40";
                case "weaponproperties:fcx.smgs.mp5.mp5sd":
                    return "MP5SD";
                case "weaponproperties:fcx.smgs.mp5.mp5k":
                    return "MP5k";
                case "weaponproperties:fcx.smgs.mp5.mp5k.mp5k_ulc_americanmuscle":
                    return "MP5K \"American Muscle\"";
                case "weaponproperties:fcx.smgs.v45_acp.v45_acp_liveevent":
                    return "VECTOR.45 ACP \"4 Color Fun\"";
                case "weaponproperties:fcx.smgs.mp34":
                    return "MP34";
                case "weaponproperties:fcx.smgs.mp34._liveevent":
                    return "MP34 \"Rye & Sons\"";
                case "weaponproperties:fcx.rifles.ar-c":
                    return "AR-C";
                // In the 45/70 keys the long barrel is the base and the short-barrel -T form
                // extends it. In the MS16 keys the short barrel is the base, labelled MS16
                // Trooper, and the long-barrel extension is labelled MS16.
                case "weaponproperties:fcx.rifles.4570_barrellong":
                    return "45/70";
                case "weaponproperties:fcx.rifles.ms16_barrelshort.ms16_barrellong":
                    return "MS16";
                case "weaponproperties:fcx.rifles.4570_barrellong.4570-t_barrelshort":
                    return "45/70-T";
                case "weaponproperties:fcx.rifles.ms16_barrelshort":
                    return "MS16 Trooper";
                case "weaponproperties:fcx.rifles.ak47":
                    return "AK-47";
                case "weaponproperties:fcx.rifles.ak47.ak47_modern":
                    return "AK-M";
                case "weaponproperties:fcx.rifles.bp2.bp2_live_event":
                    return "BP-2 \"Infinite fun\"";
                case "weaponproperties:fcx.rifles.ar-c._prst2":
                    return "AR-C \"THE SHARK\"";
                case "weaponproperties:fcx.rifles.4570_barrellong._prst":
                    return "45/70 \"FALL'S GHOST\"";
                // The AK-MS labels come from different ak47_modern extensions: ak47_modern_s._prst
                // gives The Whitetailer and ak47_modern_s_nostock gives Warrior. The 04_epic_
                // nostock form further down gives Optimized AKMS.
                case "weaponproperties:fcx.rifles.ak47.ak47_modern.ak47_modern_s._prst":
                    return "AK-MS \"The Whitetailer\"";
                case "weaponproperties:fcx.rifles.ak47.ak47_modern.ak47_modern_s_nostock":
                    return "AK-MS \"Warrior\"";
                case "weaponproperties:fcx.rifles.ar-cl":
                    return "AR-CL";
                case "weaponproperties:fcx.rifles.308carbine":
                    return "308 CARBINE";
                case "weaponproperties:fcx.rifles.mbp50":
                    return "MBP .50";
                case "weaponproperties:fcx.rifles.sa-50":
                    return "SA-50";
                case "weaponproperties:fcx.rifles.ar-cl._prst":
                    return "AR-CL \"SHARKBITE\"";
                case "weaponproperties:fcx.rifles.308carbine._prst":
                    return "308 Carbine \"OLD FLAME\"";
                case "weaponproperties:fcx.rifles.mbp50.mbp50_blood_dragon":
                    return "MBP .50 \"BLOOD & DRAGON\"";
                case "weaponproperties:fcx.rifles.mbp50.mbp50_ulc_damascus":
                    return "MBP .50 Gold & Steel";
                case "weaponproperties:fcx.lmg.m60e4":
                    return "M60";
                case "weaponproperties:fcx.lmg.m249":
                    return "M249";
                case "weaponproperties:fcx.bows.compound_bow":
                    return "COMPOUND BOW";
                case "weaponproperties:fcx.bows.slingshot":
                    return "SLINGSHOT";
                case "weaponproperties:fcx.bows.recurvebow":
                    return "RECURVE BOW";
                case "weaponproperties:fcx.rpg.rpg-7_modern":
                    return "RPG-7";
                case "weaponproperties:fcx.rpg.rat4":
                    return "RAT4";
                case "weaponproperties:fcx.flamethrower":
                    return "FLAMETHROWER";
                // The returned label need not echo the key's spelling: the magnopulzer key yields
                // MAGNOPULSER.
                case "weaponproperties:fcx.magnopulzer":
                    return "MAGNOPULSER";
                // The bare fishingrod key gives BASIC FISHING ROD, and thenatural, wonderboy and
                // oldbetsy each add one segment to it for their own labels.
                case "weaponproperties:fcx.fishingrod":
                    return "BASIC FISHING ROD";
                case "weaponproperties:fcx.fishingrod.thenatural":
                    return "NATURAL FISHING ROD";
                case "weaponproperties:fcx.fishingrod.wonderboy":
                    return "WONDERBOY FISHING ROD";
                case "weaponproperties:fcx.fishingrod.oldbetsy":
                    return "OLD BETSY FISHING ROD";

                
                case "weaponproperties:fcx.lmg.m249._prst":
                    return "M249 \"Militia\"";
                case "weaponproperties:fcx.lmg.mg42":
                    return "MG42";
                case "weaponproperties:fcx.lmg.mg42.mg42_liveevent":
                    return "MG42 \"BUZZKILL\"";
                case "weaponproperties:fcx.rpg.rpg-7_modern._liveevent_shovel":
                    return "SHOVEL LAUNCHER";
                case "weaponproperties:fcx.flamethrower._prst":
                    return "FLAMES ON FLAMES";
                case "weaponproperties:fcx.flamethrower.flamethrower_liveevent_alt":
                    return "Flamethrower \"Cleansing Fire\"";
                // flamethrower_rainbow extends flamethrower_liveevent_alt, so the NEON SPARKLE key
                // sits two segments past the base flamethrower key, and only the exact full string
                // reaches it.
                case "weaponproperties:fcx.flamethrower.flamethrower_liveevent_alt.flamethrower_rainbow":
                    return "FLAMETHROWER \"NEON SPARKLE\"";
                case "weaponproperties:fcx.flamethrower.flamethrower_liveevent":
                    return "Flamethrower \"Flamebearer\"";
                // These keys use the fc3 prefix like the 1887 base. p416_npc and bushman each
                // extend p416 by one segment.
                case "weaponproperties:fc3.p416":
                    return "P416";
                case "weaponproperties:fc3.p416.p416_npc":
                    return "P416 NPC";
                case "weaponproperties:fc3.p416.bushman":
                    return "BUSHMAN";

                //Postlaunch
                case "weaponproperties:fcx.autopistols.zpostlaunch_ajm9":
                    // Most keys in this group carry a 01_common_ segment and return Rusty labels.
                    // zpostlaunch_ajm9 and the sawlauncher_v0 key are named differently but are
                    // matched the same way.
                    return "A.J.M.9";
                case "weaponproperties:melee.onehanded.01_common_baseballbat":
                    return "Old Wood Bat";
                case "weaponproperties:fcx.pistols.01_common_1911":
                    return "Rusty 1911";
                case "weaponproperties:fcx.revolver44magnum.01_common_magnum":
                    return "Rusty .44 MAGNUM";
                case "weaponproperties:fcx.autopistols.01_common_smg-11":
                    return "Rusty SMG-11";
                case "weaponproperties:fcx.smgs.01_common_mp5":
                    return "Rusty MP5";
                case "weaponproperties:fcx.shotguns.01_common_m133":
                    return "Rusty M133";
                case "weaponproperties:fcx.rifles.ar-c.01_common_ar-c":
                    return "Rusty AR-C";
                case "weaponproperties:fcx.rifles.01_common_svd":
                    return "Rusty SVD";
                case "weaponproperties:fcx.lmg.01_common_m60e4":
                    return "Rusty M60";
                case "weaponproperties:fcx.bows.04_epic_recurvebow.01_common_primitivebow":
                    // Segments naming other tiers play no part in matching: this key contains
                    // 04_epic_recurvebow, yet it sits in the Postlaunch group and returns
                    // Treebranch Bow.
                    return "Treebranch Bow";
                case "weaponproperties:fcx.rpg.01_common_rpg-7":
                    return "Rusty RPG-7";
                case "weaponproperties:fcx.flamethrower.01_common_flamethrower":
                    return "Rusty Flamethrower";
                case "weaponproperties:fcx.disclauncher.01_common_sawlauncher_v0":
                    return "Saw Launcher V.0";
                //Rare
                case "weaponproperties:melee.onehanded.pipe.03_rare_pipe_03":
                    return "Makeshift Bolted Pipe";
                // This key holds both 05_legendary and 06_rare segments, and only the full string
                // decides its label. The escaped double quotes are part of the returned text.
                case "weaponproperties:melee.onehanded.05_legendary_shovel.06_rare_shovel_ulc":
                    return "\"Optimism\" Shovel";
                case "weaponproperties:fcx.pistols.03_rare_m9":
                    return "Makeshift M9";
                case "weaponproperties:fcx.pistols.03_rare_p226":
                    return "Makeshift P226";
                case "weaponproperties:fcx.smgs.03_rare_mp34":
                    return "Makeshift MP34";
                case "weaponproperties:fcx.smgs.03_rare_mp40":
                    return "Makeshift MP40";
                case "weaponproperties:fcx.smgs.04_epic_v45_acp.06_prestige_v45_acp_prestige":
                    return "\"Space Force\" VECTOR.45 ACP";
                // zzcut_uncommon_ is just another segment, and the full chain must be supplied to
                // get Makeshift M133 MS. The shorter prefix ...01_common_m133 returns Rusty M133
                // instead.
                case "weaponproperties:fcx.shotguns.01_common_m133.zzcut_uncommon_m133_modern.03_rare_m133_modern_barrelshort":
                    return "Makeshift M133 MS";
                case "weaponproperties:fcx.shotguns.05_legendary_d2.06_epic_d2_ulc":
                    return "\"Sin Eater\" D2";
                case "weaponproperties:fcx.shotguns.03_rare_sbs":
                    return "Makeshift SBS";
                case "weaponproperties:fcx.rifles.4570_barrellong.03_rare_4570-t_barrellong":
                    return "Makeshift 45/70-T";
                case "weaponproperties:fcx.rifles.ak47.03_rare_ak47classic":
                    return "Makeshift AK-47";
                case "weaponproperties:fcx.rifles.03_rare_308carbine":
                    return "Makeshift 308 CARBINE";
                case "weaponproperties:fcx.lmg.01_common_m60e4.03_rare_m60vn":
                    return "Makeshift M60";
                case "weaponproperties:fcx.rpg.03_rare_rat4_v1":
                    return "Makeshift RAT4";
                // Chosen Bow extends the Treebranch Bow key by one segment, which in turn extends
                // the Optimized Recurve Bow key: three nested keys give three labels.
                case "weaponproperties:fcx.bows.04_epic_recurvebow.01_common_primitivebow.03_rare_primitivebowv2":
                    return "Chosen Bow";
                case "weaponproperties:fcx.bows.03_rare_slingshot":
                    return "Makeshift Slingshot";
                // The saw launcher versions v0 through v3 and vt are flat sibling keys under
                // fcx.disclauncher, and none extends another.
                case "weaponproperties:fcx.disclauncher.03_rare_sawlauncher_v1":
                    return "Saw Launcher V.1";
                //Epic
                case "weaponproperties:melee.onehanded.pipe.04_epic_pipe_02":
                    return "Optimized Socket Pipe";
                case "weaponproperties:melee.onehanded.01_common_baseballbat.04_epic_baseballbat_aluminum":
                    return "Optimized Steel Bat";
                case "weaponproperties:fcx.autopistols.04_epic_ajm9":
                    return "Optimized A.J.M.9";
                case "weaponproperties:fcx.autopistols.04_epic_skorpion":
                    return "Optimized SKORPION";
                // This key is filed under Epic although its last segment names 06_rare. The
                // grouping comments are only for reading and have no effect on which case matches.
                case "weaponproperties:fcx.revolver44magnum.barrel_03_long.06_rare_44mag_ulc":
                    return "\"Guerilla-Gear\" .44 MAGNUM";
                case "weaponproperties:fcx.smgs.04_epic_v45_acp":
                    return "Optimized VECTOR.45 ACP";
                case "weaponproperties:fcx.smgs.01_common_mp5.04_epic_mp5sd":
                    return "Optimized MP5SD";
                case "weaponproperties:fcx.shotguns.04_epic_1887":
                    return "Optimized 1887";
                case "weaponproperties:fcx.rifles.04_epic_ms16_barrelshort":
                    return "Optimized MS16";
                case "weaponproperties:fcx.rifles.ak47.ak47_modern.04_epic_ak47_modern_s_nostock":
                    return "Optimized AKMS";
                case "weaponproperties:fcx.rifles.04_epic_mbp50":
                    return "Optimized MBP .50";
                case "weaponproperties:fcx.lmg.04_epic_m249":
                    return "\"Gardener's Fury\" M249";
                // 06_prestige_m249_prst extends the 04_epic_m249 key, so the two return
                // "Gardener's Fury" M249 and "Graffiti" M249 respectively.
                case "weaponproperties:fcx.lmg.04_epic_m249.06_prestige_m249_prst":
                    return "\"Graffiti\" M249";
                case "weaponproperties:fcx.rpg.03_rare_rat4_v1.04_epic_rat4_v2":
                    return "Optimized RAT4";
                case "weaponproperties:fcx.bows.04_epic_recurvebow":
                    return "Optimized Recurve Bow";
                case "weaponproperties:fcx.flamethrower.01_common_flamethrower.04_epic_flamethrower":
                    return "Optimized Flamethrower";
                case "weaponproperties:fcx.disclauncher.04_epic_sawlauncher_v2":
                    return "Saw Launcher V.2";
                //Legendary
                case "weaponproperties:melee.onehanded.01_common_baseballbat.05_legendary_baseballbat_spiked":
                    return "\"Punk\" Bat";
                case "weaponproperties:melee.onehanded.05_legendary_shovel":
                    return "\"Nailed It\" Shovel";
                case "weaponproperties:melee.onehanded.05_legendary_shovel.06_prestige_shovel_prst":
                    return "\"Reality\" Shovel";
                case "weaponproperties:fcx.pistols.05_legendary_p08_classic":
                    return "\"It's A Tarp\" P08";
                case "weaponproperties:fcx.pistols.05_legendary_d50":
                    return "\"DIY\" D50";
                // Two different keys, the 06_prestige_ajm9_prst and 06_rare_ajm9_ulc extensions of
                // 04_epic_ajm9, both return the same "Blood Dragon" A.J.M.9 label, so a label
                // cannot be mapped back to a single key.
                case "weaponproperties:fcx.autopistols.04_epic_ajm9.06_prestige_ajm9_prst":
                    return "\"Blood Dragon\" A.J.M.9";
                case "weaponproperties:fcx.autopistols.04_epic_ajm9.06_rare_ajm9_ulc":
                    return "\"Blood Dragon\" A.J.M.9";
                case "weaponproperties:fcx.autopistols.05_legendary_a-99":
                    return "\"X-MAS TAPE\" A-99";
                case "weaponproperties:fcx.smgs.05_legendary_bz19":
                    return "\"Belt It Out\" BZ19";
                case "weaponproperties:fcx.shotguns.05_legendary_spas-12":
                    return "\"Spraypaint And Pray\" SPAS-12";
                case "weaponproperties:fcx.shotguns.05_legendary_d2":
                    return "\"Such A Boar\" D2";
                case "weaponproperties:fcx.shotguns.05_legendary_d2.06_prestige_d2_prst":
                    return "\"Blissful Agony\" D2";
                case "weaponproperties:fcx.rifles.ar-c.01_common_ar-c.05_legendary_ar-c":
                    return "\"Rock-Paper-Scissors\" AR-C";
                case "weaponproperties:fcx.rifles.05_legendary_bp2":
                    return "\"The Works\" BP-2";
                case "weaponproperties:fcx.rifles.05_legendary_m16a1":
                    return "\"Giant Tool\" M-16";
                // This is the longest AK chain: ak47, ak47_modern, the 04_epic nostock form and
                // its 06_prestige extension give AK-47, AK-M, Optimized AKMS and "Radiation-Pink"
                // AK-MS at each level.
                case "weaponproperties:fcx.rifles.ak47.ak47_modern.04_epic_ak47_modern_s_nostock.06_prestige_ak47_modern_s_nostock_prst":
                    return "\"Radiation-Pink\" AK-MS";
                case "weaponproperties:fcx.rifles.05_legendary_sa-50":
                    return "\"Length Of Pipe\" SA-50";
                case "weaponproperties:fcx.rifles.05_legendary_sa-50.06_prestige_sa-50_prst":
                    return "\"Space Force\" SA-50";
                case "weaponproperties:fcx.rifles.04_epic_mbp50.06_prestige_mbp50_prst":
                    return "\"Guerilla-Gear\" MBP .50";
                case "weaponproperties:fcx.lmg.05_legendary_mg42":
                    return "\"Blunderbuss\" MG42";
                case "weaponproperties:fcx.launchers.05_legendary_m-79":
                    return "\"Bison Burger\" M-79";
                case "weaponproperties:fcx.launchers.05_legendary_m-79.06_prestige_m-79_prst":
                    return "\"Color Spray\" M-79";
                case "weaponproperties:fcx.bows.05_legendary_compound_bow":
                    return "\"Lucky Shot\" Compound Bow";
                case "weaponproperties:fcx.bows.04_epic_recurvebow.06_prestige_recurvebow_prst":
                    return "\"Blood Dragon\" Recurve Bow";
                case "weaponproperties:fcx.flamethrower.01_common_flamethrower.04_epic_flamethrower.05_legendary_flamethrower":
                    return "\"Weedkiller\" Flamethrower";
                // Four levels sit under the common flamethrower key, giving Rusty Flamethrower,
                // Optimized Flamethrower, "Weedkiller" and "Unicorn" as segments are added.
                case "weaponproperties:fcx.flamethrower.01_common_flamethrower.04_epic_flamethrower.05_legendary_flamethrower.06_prestige_flamethrower_prst":
                    return "\"Unicorn\" Flamethrower";
                case "weaponproperties:fcx.disclauncher.05_legendary_sawlauncher_v3":
                    return "\"Bear With Me\" Saw Launcher V.3";
                case "weaponproperties:fcx.disclauncher.05_legendary_sawlauncher_vt":
                    return "Saw Launcher V.T";

                default:
                    // Unknown keys come back as passed in, not lowercased. No label begins with
                    // weaponproperties:, so a result equal to the input means no case matched.
                    return nomadPropertyName;
            }
        }
    }
}
