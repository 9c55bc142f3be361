/*
 * Builds a searchable set of bone-weighted sample points from the base mesh, and lists the skin
 * definitions the mod offers. BaseWeightSource.Create reads the base mesh and moves each kept
 * vertex into renderer space through the RigSpace's leagueToRenderer matrix. It remaps the
 * vertex's League joint influences onto the model's bones by name, then buckets the weighted
 * vertices in a uniform grid that Nearest searches for the k closest points. The RigSpace must
 * already be fitted, because both the positions and the bone lookups come from it.
 * LeagueSkinCatalog expands compact per-skin arguments into LeagueSkinDefinition records with
 * derived file names, folders and localization tokens.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;

namespace LuxMod.Modules.LeagueSkins {
    /// <summary>
    /// Holds one sample per kept base-mesh vertex; bones and weights are parallel to positions with
    /// four influence slots each, so slot k of sample i lives at i * 4 + k.
    /// </summary>
    internal class BaseWeightSource {
        internal Vector3[] positions;
        internal Transform[] bones;
        internal float[] weights;
        /// <summary>
        /// Maps a packed cell coordinate (see Key) to the indices into positions of the samples
        /// that fall in that cell; only samples with at least one positive weight are stored.
        /// </summary>
        private readonly Dictionary<long, List<int>> grid = new Dictionary<long, List<int>>();
        private float cellSize;
        /// <summary>
        /// Set to a tenth of cellSize when the source is built; it is not read within this class.
        /// </summary>
        internal float minDistance;

        /// <summary>
        /// Nearest stops widening after this many rings, so a query far from every sample can
        /// return fewer than k results.
        /// </summary>
        private const int MaxRings = 30;

        /// <summary>
        /// Returns null when the base mesh resource cannot be loaded; otherwise the rig's
        /// leagueToRenderer and bone names decide where every sample lands and which bones it binds
        /// to.
        /// </summary>
        internal static BaseWeightSource Create(LeagueSkeleton baseSkeleton, RigSpace rig) {
            byte[] data = LeagueResources.Load("Base", "lux.skn");
            if (data == null) {
                return null;
            }

            LeagueMesh mesh = LeagueMesh.Read(data);
            // Part names are matched without regard to case.
            HashSet<string> excluded = new HashSet<string>(LeagueSkinBuilder.BaseExcludedParts, StringComparer.OrdinalIgnoreCase);

            List<int> vertices = new List<int>();
            foreach (LeagueMeshPart part in mesh.parts) {
                if (excluded.Contains(part.name)) {
                    continue;
                }
                // The range is clamped to the position array, so a part whose declared range runs
                // past the end simply contributes fewer vertices.
                for (int i = part.vertexStart; i < part.vertexStart + part.vertexCount && i < mesh.positions.Length; i++) {
                    vertices.Add(i);
                }
            }

            BaseWeightSource source = new BaseWeightSource {
                positions = new Vector3[vertices.Count],
                bones = new Transform[vertices.Count * 4],
                weights = new float[vertices.Count * 4]
            };

            Bounds bounds = new Bounds();
            for (int i = 0; i < vertices.Count; i++) {
                int vertex = vertices[i];
                Vector3 position = rig.leagueToRenderer.MultiplyPoint3x4(mesh.positions[vertex]);
                source.positions[i] = position;
                // Seeding the bounds from the first point keeps the world origin out of them; a
                // default Bounds would always contain it.
                if (i == 0) {
                    bounds = new Bounds(position, Vector3.zero);
                } else {
                    bounds.Encapsulate(position);
                }

                for (int k = 0; k < 4; k++) {
                    float weight = mesh.weights[vertex * 4 + k];
                    int index = mesh.boneIndices[vertex * 4 + k];
                    // Influences with no weight, or whose index has no entry in the influence
                    // table, leave their slot empty.
                    if (weight <= 0f || index >= baseSkeleton.influences.Length) {
                        continue;
                    }
                    int joint = baseSkeleton.influences[index];
                    if (joint >= baseSkeleton.names.Length) {
                        continue;
                    }
                    string jointName = baseSkeleton.names[joint];
                    if (IsIgnored(jointName)) {
                        continue;
                    }
                    // Knee, foot and toe joints are folded onto the thigh; if no bone with the
                    // resulting name exists, the slot stays null with weight 0.
                    Transform bone = rig.Bone(LegToThigh(jointName));
                    if (bone) {
                        source.bones[i * 4 + k] = bone;
                        source.weights[i * 4 + k] = weight;
                    }
                }

                // The total covers only the influences that found a bone. For example, mapped
                // weights 0.6 and 0.2 with 0.2 dropped give 0.8 and normalize to 0.75 and 0.25,
                // while a total of 0.4 clears the whole sample.
                float total = 0f;
                for (int k = 0; k < 4; k++) {
                    total += source.weights[i * 4 + k];
                }
                if (total >= 0.5f) {
                    for (int k = 0; k < 4; k++) {
                        source.weights[i * 4 + k] /= total;
                    }
                } else {
                    for (int k = 0; k < 4; k++) {
                        source.bones[i * 4 + k] = null;
                        source.weights[i * 4 + k] = 0f;
                    }
                }
            }

            // The cell size is the largest extent divided by 40, so a mesh 2 units tall gets
            // 0.05-unit cells; an empty or single-point mesh has zero extent and falls back to
            // 0.05.
            source.cellSize = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z) / 40f;
            if (source.cellSize <= 0f) {
                source.cellSize = 0.05f;
            }
            source.minDistance = source.cellSize * 0.1f;

            // Samples whose four weights are all zero are kept in positions but never placed in
            // the grid, so Nearest cannot return them.
            for (int i = 0; i < source.positions.Length; i++) {
                if (source.weights[i * 4] <= 0f && source.weights[i * 4 + 1] <= 0f && source.weights[i * 4 + 2] <= 0f && source.weights[i * 4 + 3] <= 0f) {
                    continue;
                }
                long key = source.Key(source.Cell(source.positions[i].x), source.Cell(source.positions[i].y), source.Cell(source.positions[i].z));
                List<int> cell;
                if (!source.grid.TryGetValue(key, out cell)) {
                    cell = new List<int>();
                    source.grid[key] = cell;
                }
                cell.Add(i);
            }

            return source;
        }

        /// <summary>
        /// Only names shaped like "L_..." or "R_..." qualify; "L_Knee" becomes "L_Thigh", and every
        /// other name is returned unchanged.
        /// </summary>
        private static string LegToThigh(string jointName) {
            if (jointName.Length >= 3 && jointName[1] == '_' && (jointName[0] == 'L' || jointName[0] == 'R')
                && (jointName.IndexOf("Knee", StringComparison.OrdinalIgnoreCase) >= 0
                    || jointName.IndexOf("Foot", StringComparison.OrdinalIgnoreCase) >= 0
                    || jointName.IndexOf("Toe", StringComparison.OrdinalIgnoreCase) >= 0)) {
                return jointName[0] + "_Thigh";
            }
            return jointName;
        }

        /// <summary>
        /// Any keyword found anywhere in the name, ignoring case, excludes that joint.
        /// </summary>
        private static bool IsIgnored(string jointName) {
            foreach (string keyword in LeagueSkinBuilder.TransferIgnoredBoneKeywords) {
                if (jointName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0) {
                    return true;
                }
            }
            return false;
        }

        private int Cell(float value) {
            // The result is floored, so negative coordinates land in the cell below zero; with
            // 0.05 cells, -0.01 falls in cell -1.
            return Mathf.FloorToInt(value / cellSize);
        }

        /// <summary>
        /// Keeps the low 21 bits of each cell coordinate, so negatives wrap (-1 becomes 0x1FFFFF).
        /// Cells stay distinct only while coordinates differ by less than 2^21 on an axis.
        /// </summary>
        private long Key(int x, int y, int z) {
            return (((long)(x & 0x1FFFFF)) << 42) | (((long)(y & 0x1FFFFF)) << 21) | (z & 0x1FFFFF);
        }

        // Searches outward ring by ring until the k nearest are known to lie within the searched rings.
        internal List<KeyValuePair<int, float>> Nearest(Vector3 point, int k) {
            // Returns up to k pairs of sample index and true distance, nearest first; k must be at
            // least 1 because found[k - 1] is read once enough samples have been collected.
            int cx = Cell(point.x);
            int cy = Cell(point.y);
            int cz = Cell(point.z);

            List<KeyValuePair<int, float>> found = new List<KeyValuePair<int, float>>();
            for (int ring = 0; ring <= MaxRings; ring++) {
                for (int dx = -ring; dx <= ring; dx++) {
                    for (int dy = -ring; dy <= ring; dy++) {
                        for (int dz = -ring; dz <= ring; dz++) {
                            // Only cells on the surface of the cube at Chebyshev distance ring are
                            // visited, since the inner cells were already scanned in earlier
                            // rings.
                            if (Math.Max(Math.Abs(dx), Math.Max(Math.Abs(dy), Math.Abs(dz))) != ring) {
                                continue;
                            }
                            List<int> cell;
                            if (!grid.TryGetValue(Key(cx + dx, cy + dy, cz + dz), out cell)) {
                                continue;
                            }
                            foreach (int vertex in cell) {
                                found.Add(new KeyValuePair<int, float>(vertex, (positions[vertex] - point).sqrMagnitude));
                            }
                        }
                    }
                }

                if (found.Count >= k) {
                    found.Sort((a, b) => a.Value.CompareTo(b.Value));
                    // The query point lies inside the centre cell, so every unscanned cell is at
                    // least ring * cellSize away. Once the k-th candidate is that close, no better
                    // one can remain; with 0.05 cells at ring 2 the threshold is 0.1, or 0.01
                    // squared.
                    float ringRadius = ring * cellSize;
                    if (found[k - 1].Value <= ringRadius * ringRadius) {
                        break;
                    }
                }
            }

            // Sorting again is needed because the loop can end by exhausting MaxRings after adding
            // samples from its last ring, which were never sorted.
            found.Sort((a, b) => a.Value.CompareTo(b.Value));
            if (found.Count > k) {
                found.RemoveRange(k, found.Count - k);
            }
            for (int i = 0; i < found.Count; i++) {
                // Squared distances are converted to real distances only now, after the
                // comparisons are done.
                found[i] = new KeyValuePair<int, float>(found[i].Key, Mathf.Sqrt(found[i].Value));
            }
            return found;
        }
    }

    internal static class LeagueSkinCatalog {
        /// <summary>
        /// Reads the arguments as part/texture pairs; a trailing unpaired argument is ignored and a
        /// repeated part keeps its last texture.
        /// </summary>
        private static Dictionary<string, string> Tex(params string[] partThenTexture) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i + 1 < partThenTexture.Length; i += 2) {
                result[partThenTexture[i]] = partThenTexture[i + 1];
            }
            return result;
        }

        private static LeagueSkinDefinition Skin(int id, string displayName, string file, string defaultTexture, Dictionary<string, string> partTextures, params string[] hiddenParts) {
            // The folder and token use a two-digit id while the icon file does not: id 1 gives
            // "Skin01", "LUX_LUX_LEAGUE_SKIN01_NAME" and "luxloadscreen_1.tex".
            string folderNumber = id.ToString("00");
            return new LeagueSkinDefinition {
                folder = "Skin" + folderNumber,
                meshFile = file + ".skn",
                skeletonFile = file + ".skl",
                nameToken = "LUX_LUX_LEAGUE_SKIN" + folderNumber + "_NAME",
                displayName = displayName,
                iconFolder = "Skin" + folderNumber,
                iconTexture = "luxloadscreen_" + id + ".tex",
                defaultTexture = defaultTexture,
                partTextures = partTextures ?? new Dictionary<string, string>(),
                hiddenParts = hiddenParts
            };
        }

        /// <summary>
        /// Every element variant shares the Skin07 icon, while its folder and token carry the
        /// element name, for example "Skin07Air" and "LUX_LUX_LEAGUE_SKIN07_AIR_NAME"; partTextures
        /// is not assigned here.
        /// </summary>
        private static LeagueSkinDefinition Element(string element, string displayName, string file, string texture, params string[] hiddenParts) {
            return new LeagueSkinDefinition {
                folder = "Skin07" + element,
                meshFile = file + ".skn",
                skeletonFile = file + ".skl",
                nameToken = "LUX_LUX_LEAGUE_SKIN07_" + element.ToUpperInvariant() + "_NAME",
                displayName = displayName,
                iconFolder = "Skin07",
                iconTexture = "luxloadscreen_7.tex",
                defaultTexture = texture,
                hiddenParts = hiddenParts
            };
        }

        /// <summary>
        /// Passed as hiddenParts to three skins; an array handed to a params parameter is used as
        /// is, so all three definitions share this one instance.
        /// </summary>
        private static readonly string[] AcademiaProps = {
            "Lux_Skin15_Recall_MAT", "Lux_Skin15_Dummy_MAT", "Lux_Skin15_DummyStick_MAT",
            "Lux_Skin15_DummyHair_MAT", "Lux_Skin15_Book_MAT", "Lux_Skin15_Bread_MAT"
        };

        /// <summary>
        /// Mesh and skeleton file names differ between element variants, and the Dark variant
        /// reuses the base Elementalist files with only a different texture.
        /// </summary>
        internal static readonly LeagueSkinDefinition[] definitions = {
            Skin(1, "Sorceress", "lux_witch", "lux_witch_tx_cm.tex", null),
            Skin(2, "Spellthief", "lux_spellthief", "lux_spellthief_tx_cm.tex", null),
            Skin(3, "Commando", "lux_commando", "lux_commando_tx_cm.tex", null),
            Skin(4, "Imperial", "lux_imperial", "lux_imperial_tx_cm.tex", null),
            Skin(5, "Steel Legion", "lux_steellegion", "lux_steellegion_tx_cm.tex", null),
            Skin(6, "Star Guardian", "lux_skin06", "lux_skin06_tx_cm.tex", null),
            Skin(7, "Elementalist", "lux_skin07", "lux_skin07_light_tx_cm.tex", null),
            Element("Air", "Elementalist (Air)", "lux_air_skin07", "lux_skin07_air_tx_cm.tex"),
            Element("Dark", "Elementalist (Dark)", "lux_skin07", "lux_skin07_dark_tx_cm.tex"),
            Element("Fire", "Elementalist (Fire)", "lux_skin07_fire", "lux_skin07_fire_tx_cm.tex"),
            Element("Ice", "Elementalist (Ice)", "lux_skin07_ice", "lux_skin07_frost_tx_cm.tex"),
            Element("Magma", "Elementalist (Magma)", "lux_skin07_magma", "lux_skin07_magma_tx_cm.tex"),
            Element("Mystic", "Elementalist (Mystic)", "lux_skin07_mystic", "lux_skin07_mystic_tx_cm.tex"),
            Element("Nature", "Elementalist (Nature)", "lux_skin07_nature", "lux_skin07_nature_tx_cm.tex"),
            Element("Storm", "Elementalist (Storm)", "lux_skin07_storm", "lux_skin07_storm_tx_cm.tex"),
            Element("Water", "Elementalist (Water)", "luxwater_skin07", "lux_skin07_water_tx_cm.tex", "Water_FX_Mat"),
            Skin(8, "Lunar Empress", "lux_skin08", "lux_skin08_tx_cm.tex", null, "Skin08_PetA_Mat", "Skin08_PetB_Mat"),
            Skin(14, "Pajama Guardian", "lux_skin14", "lux_skin14_tx_cm.tex", null),
            Skin(15, "Battle Academia", "lux_skin15", "lux_skin15_tx_cm.tex", null, AcademiaProps),
            Skin(16, "Prestige Battle Academia", "lux_skin16", "lux_skin16_tx_cm.tex", null, AcademiaProps),
            Skin(17, "Dark Cosmic", "lux_skin17", "lux_skin17_tx_cm.tex", null),
            Skin(18, "Cosmic", "lux_skin18", "lux_skin18_tx_cm.tex", Tex(
                "Collar_MAT", "lux_skin18_collar_tx_cm.tex")),
            Skin(19, "Space Groove", "lux_skin19", "lux_skin19_tx_cm.tex", Tex(
                "skirt", "lux_skin19_skirt_mat.tex"),
                "Lux_Skin15_Bread_MAT", "Lux_Skin15_Book_MAT", "DriverMesh_MAT",
                "BlobbyBaby", "BoogieGlass", "RollerSkates"),
            Skin(29, "Porcelain", "lux_skin29", "lux_skin29_tx_cm.tex", null, "Rabbit"),
            Skin(38, "Soul Fighter", "lux_skin38", "lux_skin38_tx_cm.tex", Tex(
                "Staff", "lux_skin38_weapon_tx_cm.tex",
                "scroll", "lux_skin38_weapon_tx_cm.tex"),
                "robot", "cable", "brokenCable", "legUpper"),
            Skin(39, "Prestige Battle Academia (2022)", "lux_skin39", "lux_skin39_tx_cm.tex", null, AcademiaProps),
            Skin(40, "Prestige Porcelain", "lux_skin40", "lux_skin40_tx_cm.tex", null, "Rabbit"),
            Skin(42, "Empyrean", "lux_skin42", "lux_skin42_tx_cm.tex", null),
            Skin(61, "Faerie Court", "lux_skin61", "lux_skin61_tx_cm.tex", null,
                "Recall", "Autumn_Pixie", "Spring_Pixie", "Summer_Pixie", "Wings", "Ground"),
            Skin(70, "Prestige Spirit Blossom", "lux_skin70", "lux_skin70_tx_cm.tex", null),
            Skin(72, "Panda Pal", "lux_skin72", "lux_skin72_tx_cm.tex", null, "Paint", "Panda", "Reel", "Ribbon", "Ribbon01")
        };
    }

    internal class SpringChainBone {
        internal Transform bone;
        internal int parent;
        internal int kind;
    }
}
