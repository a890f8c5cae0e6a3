using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace LynxLeftovers
{
    /// <summary>
    /// Registers the mod's prefabs, cloned from vanilla so every material and shader stays vanilla:
    ///  - LynxLeftovers: Entrails clone with its own visuals stripped and the chest's
    ///    "blackmetalchest" mesh worn as a small jar under the "attach" child, a box
    ///    collider for pickup, and an icon rendered in game.
    ///  - LynxMeatGrinder: a chest clone turned into a 4x2 container, dressed with the
    ///    windmill's grindstone, a mast and the windmill's propeller (both spinning while
    ///    it runs) and the windmill's "_enabled" effects as its active visual.
    ///  - LynxStockCask: a chest clone with its barrel mesh removed, the smoker's mesh made
    ///    metal, the smoker's smoke and the fire pit's light as its active visual.
    /// Both pieces are Hammer-built at the forge; the BuildCategory config can move them to
    /// any vanilla tab.
    /// </summary>
    internal static class Content
    {
        /// <summary>
        /// The item is fully built, including its icon, before AddItem hands it to Jotunn; the two
        /// pieces follow.
        /// </summary>
        public static void Register()
        {
            RegisterLeftovers();
            RegisterGrinder();
            RegisterStewpot();
        }

        private static void RegisterLeftovers()
        {
            // Entrails clone with no food stats of its own, teleportable.
            GameObject pre = PrefabManager.Instance.CreateClonedPrefab(FoodRules.LeftoversPrefab, "Entrails");
            ItemDrop.ItemData.SharedData shared = pre.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_lynx_leftovers";
            shared.m_description = "$item_lynx_leftovers_desc";
            shared.m_maxStackSize = 50;
            shared.m_weight = 0.3f;
            // With all three food values at zero, FoodRules.Value is 0, so leftovers are never
            // Hearty-capable, grindable or Hearty.
            shared.m_food = 0f;
            shared.m_foodStamina = 0f;
            shared.m_foodEitr = 0f;
            shared.m_teleportable = true;

            // Strip the Entrails' own colliders and visuals.
            foreach (Collider col in pre.GetComponentsInChildren<Collider>(true))
            {
                // DestroyImmediate rather than Destroy, which waits until the end of the frame, so
                // the old parts are gone before the jar is added and the icon is rendered.
                Object.DestroyImmediate(col);
            }
            foreach (Renderer r in pre.GetComponentsInChildren<Renderer>(true))
            {
                Object.DestroyImmediate(r);
            }
            foreach (MeshFilter mf in pre.GetComponentsInChildren<MeshFilter>(true))
            {
                Object.DestroyImmediate(mf);
            }
            foreach (LODGroup lg in pre.GetComponentsInChildren<LODGroup>(true))
            {
                Object.DestroyImmediate(lg);
            }

            // The jar mesh is re-seated under the "attach" child (emptied first), keeping
            // its world pose and scale.
            GameObject pot = CopyChild(PrefabManager.Instance.GetPrefab("piece_chest_barrel"),
                "New/blackmetalchest", pre.transform, Vector3.zero, new Vector3(0f, 180f, 0f), 0.25f);
            // The jar starts under the root as the chest barrel's mesh, turned 180 degrees about Y
            // at a quarter of its source scale, and is then moved under attach.
            pot.name = "leftovers_jar";
            Transform attach = pre.transform.Find("attach");
            if (attach == null)
            {
                attach = new GameObject("attach").transform;
                attach.SetParent(pre.transform, false);
            }
            // The child list is copied first, because destroying children while enumerating the
            // transform itself would change what is being enumerated.
            foreach (Transform t in attach.Cast<Transform>().ToList())
            {
                Object.DestroyImmediate(t.gameObject);
            }
            Vector3 worldPos = pot.transform.position;
            Quaternion worldRot = pot.transform.rotation;
            Vector3 worldScale = pot.transform.lossyScale;
            pot.transform.SetParent(attach, true);
            pot.transform.position = worldPos;
            pot.transform.rotation = worldRot;
            Vector3 attachScale = attach.lossyScale;
            // Local scale is world scale divided by attach's world scale on each axis, so the jar
            // keeps its size. For example, a jar at 0.25 under an attach at 0.5 gets 0.5. Attach
            // needs a non-zero scale on every axis.
            pot.transform.localScale = new Vector3(worldScale.x / attachScale.x, worldScale.y / attachScale.y, worldScale.z / attachScale.z);

            // Pickup collider on the root, sized to the jar.
            BoxCollider box = pre.AddComponent<BoxCollider>();
            // The centre's Y is about half the 0.225 height (0.1125), so the box rests on the
            // root's origin.
            box.center = new Vector3(0f, 0.112f, 0f);
            box.size = new Vector3(0.2f, 0.225f, 0.2f);
            // The jar copy came in on piece_nonsolid and is put back on the item's own layer.
            SetLayerRecursive(pot, pre.layer);

            // Rendered after the jar is in place so the icon shows the jar, and without the render
            // cache.
            Sprite icon = RenderManager.Instance.Render(
                new RenderManager.RenderRequest(pre)
                {
                    Rotation = RenderManager.IsometricRotation,
                    Width = 128,
                    Height = 128,
                    UseCache = false,
                });
            if (icon != null)
            {
                shared.m_icons = new[] { icon };
            }
            else
            {
                Plugin.Log.LogWarning("Leftovers icon render failed; keeping the Entrails icon");
            }

            // fixReference is false because everything comes from vanilla prefabs, so there are no
            // mock references for Jotunn to resolve.
            ItemManager.Instance.AddItem(new CustomItem(pre, fixReference: false));
        }

        private static void RegisterGrinder()
        {
            // Chest clone turned into a 4x2 container and dressed with windmill parts:
            // the grindstone, a mast and the propeller, which spin while it runs, plus the
            // windmill's "_enabled" effects as the active visual.
            GameObject pre = PrefabManager.Instance.CreateClonedPrefab("LynxMeatGrinder", "piece_chest_barrel");
            Transform tr = pre.transform;
            GameObject windmill = PrefabManager.Instance.GetPrefab("windmill");

            // The grinder keeps the barrel mesh and its root collider as its body. Only the stew
            // pot strips them.
            PrepareContainerBase(pre, "$piece_lynx_grinder", stripBarrelMesh: false);

            // The windmill's own grindstone mesh at half size.
            GameObject grindstone = CopyChild(windmill, "grindstone", tr,
                new Vector3(0f, 0.33f, 0f), Vector3.zero, 0.5f);

            // Mast up to the propeller, in the grindstone's material.
            const float capBase = 1.44f;
            // capY is where the propeller sits: 1.44 + 0.45 = 1.89.
            const float capY = capBase + 0.45f;
            Material mastMaterial = FirstMaterial(windmill, "grindstone");
            // A Unity cylinder primitive is 2 units tall, so the Y scale is half the 0.45 height
            // plus 0.03. That gives 0.255, a 0.51 tall mast overlapping 0.03 at each end, centred
            // at (1.44 + 1.89) / 2 = 1.665.
            AddCylinder(tr, "mast", new Vector3(0f, (capBase + capY) / 2f, 0f),
                new Vector3(0.06f, (capY - capBase) / 2f + 0.03f, 0.06f), mastMaterial);

            // The windmill's propeller mesh at the top of the mast.
            Transform propSrc = windmill.transform.Find("rotating/propeller");
            // The propeller keeps its source rotation, at 0.15 of its source scale, set 0.285 back
            // from the mast.
            GameObject cap = CopyTransform(propSrc, tr,
                new Vector3(0f, capY, -0.285f), propSrc.localEulerAngles, 0.15f);

            // "_enabled": the windmill's running effects, kept inactive until the grinder runs.
            GameObject aura = CopyChild(windmill, "_enabled", tr,
                new Vector3(0f, capBase - 0.684f, 0f), Vector3.zero, 0.6f);
            // The effects sit at 1.44 - 0.684 = 0.756 on Y, at 0.6 of their source scale.
            DestroyChild(aura.transform, "smoke (1)");
            // CopyTransform forces every copy active, so this one is switched off again here.
            aura.SetActive(false);

            Transform output = new GameObject("output").transform;
            output.SetParent(tr, false);
            output.localPosition = new Vector3(0f, 0.5f, -0.75f); // pushed out the back

            MeatGrinder grinder = pre.AddComponent<MeatGrinder>();
            grinder.m_activeVisual = aura;
            grinder.m_outputPoint = output;
            grinder.m_spinY = new[] { grindstone.transform };
            grinder.m_spinZ = new[] { cap.transform };

            grinder.m_spinYSpeed = 150f;
            grinder.m_spinZSpeed = -300f;

            // Borrowed from the windmill. This is null if the windmill has no Piece.
            Sprite icon = windmill.GetComponent<Piece>()?.m_icon;
            // ApplyVanillaCategory and CustomCategoryOrNull read the same config. A vanilla tab is
            // set on the Piece and Category stays null. Otherwise the Piece keeps its cloned
            // category and Jotunn uses the named custom tab.
            ApplyVanillaCategory(pre);
            PieceManager.Instance.AddPiece(new CustomPiece(pre, fixReference: false, new PieceConfig
            {
                Name = "$piece_lynx_grinder",
                Description = "$piece_lynx_grinder_desc",
                PieceTable = "Hammer",
                Category = CustomCategoryOrNull(),
                CraftingStation = "forge",
                Icon = icon,
                Requirements = new[]
                {
                    new RequirementConfig("Iron", 3, 0, true),
                    new RequirementConfig("SurtlingCore", 1, 0, true),
                    new RequirementConfig("BarrelRings", 2, 0, true),
                }
            }));
        }

        private static void RegisterStewpot()
        {
            // Chest clone with its barrel mesh replaced by the smoker's mesh in metal, the
            // smoker's smoke and the fire pit's light as the active visual, and a box collider.
            GameObject pre = PrefabManager.Instance.CreateClonedPrefab("LynxStockCask", "piece_chest_barrel");
            Transform tr = pre.transform;
            GameObject cauldron = PrefabManager.Instance.GetPrefab("cauldron_ext7_smoker");
            GameObject firepit = PrefabManager.Instance.GetPrefab("fire_pit");

            // The barrel mesh and the root collider go. The box collider added below replaces the
            // collider.
            PrepareContainerBase(pre, "$piece_lynx_stockcask", stripBarrelMesh: true);

            // Metal: the smoker's "new/high" keeps its own mesh, its materials made metal.
            Transform newRoot = tr.Find("New");
            // The smoker's mesh goes under the clone's "New" group at its origin, unrotated, at
            // its source scale.
            MakeMetal(CopyChild(cauldron, "new/high", newRoot, Vector3.zero, Vector3.zero, 1f));

            // "_simmer": smoke and light, kept inactive until the pot runs.
            GameObject aura = new GameObject("_simmer");
            aura.transform.SetParent(tr, false);
            CopyChild(cauldron, "new/SmokerFX", aura.transform, new Vector3(-0.621f, 1.088f, 0f), Vector3.zero, 1f);
            CopyChild(firepit, "_enabled_high/Point light", aura.transform, new Vector3(0f, 0.35f, -0.5f), Vector3.zero, 1f);
            aura.SetActive(false);

            Transform output = new GameObject("output").transform;
            output.SetParent(tr, false);
            output.localPosition = new Vector3(0f, 0.45f, 0.65f); // pushed out front

            // One simple solid box for the pot.
            GameObject col = new GameObject("collider") { layer = LayerMask.NameToLayer("piece") };
            // This is on the solid "piece" layer, unlike the visual copies on piece_nonsolid, so
            // this box alone gives the pot collision.
            col.transform.SetParent(tr, false);
            BoxCollider box = col.AddComponent<BoxCollider>();
            box.center = new Vector3(-0.02f, 0.52f, 0f);
            box.size = new Vector3(1.05f, 1.02f, 0.66f);

            Stewpot cask = pre.AddComponent<Stewpot>();
            cask.m_activeVisual = aura;
            cask.m_outputPoint = output;

            Sprite icon = cauldron.GetComponent<Piece>()?.m_icon;
            ApplyVanillaCategory(pre);
            PieceManager.Instance.AddPiece(new CustomPiece(pre, fixReference: false, new PieceConfig
            {
                Name = "$piece_lynx_stockcask",
                Description = "$piece_lynx_stockcask_desc",
                PieceTable = "Hammer",
                Category = CustomCategoryOrNull(),
                CraftingStation = "forge",
                Icon = icon,
                Requirements = new[]
                {
                    new RequirementConfig("Iron", 5, 0, true),
                    new RequirementConfig("BarrelRings", 1, 0, true),
                }
            }));
        }

        /// <summary>Vanilla tab from config, or false for the Mods tab (custom category).</summary>
        private static bool VanillaCategory(out Piece.PieceCategory cat)
        {
            // A null config value counts as empty.
            string val = (Plugin.BuildCategory.Value ?? "").Trim();
            cat = Piece.PieceCategory.Crafting;
            // Empty means the Crafting tab.
            if (val.Length == 0) return true;
            // The name match ignores case. All and Max are not real tabs, so they and unknown
            // names fall through to a custom tab.
            return System.Enum.TryParse(val, true, out cat)
                   && cat != Piece.PieceCategory.All
                   && cat != Piece.PieceCategory.Max;
        }

        /// <summary>Places the clone in whatever tab the config names.</summary>
        private static void ApplyVanillaCategory(GameObject go)
        {
            // With a custom tab, the Piece keeps the category it was cloned with.
            if (VanillaCategory(out Piece.PieceCategory cat))
                go.GetComponent<Piece>().m_category = cat;
        }

        /// <summary>The config's tab name for the Jotunn placement, or null for vanilla ones.</summary>
        private static string CustomCategoryOrNull()
        {
            // Only reached with a non-empty, non-vanilla value, so Value is not null here. For
            // example, "Lynx" yields a custom tab named Lynx.
            return VanillaCategory(out _) ? null : Plugin.BuildCategory.Value.Trim();
        }

        /// <summary>
        /// Replaces every shared material with a metallic copy under the Standard shader,
        /// keeping the main and normal textures. Without that shader, a tinted copy of the
        /// original material is used instead.
        /// </summary>
        private static void MakeMetal(GameObject go)
        {
            // Looked up once per call. A null result switches every material to the tinted
            // fallback.
            Shader standard = FindStandardShader();
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                // sharedMaterials hands back a copy of the array, so the mapped array must be
                // assigned back.
                r.sharedMaterials = r.sharedMaterials.Select(m =>
                {
                    // Null slots stay null so material indices still line up with submeshes.
                    if (m == null) return m;
                    Material metal;
                    if (standard != null)
                    {
                        metal = new Material(standard) { name = m.name + "_lynxsteel" };
                        if (m.HasProperty("_MainTex")) metal.SetTexture("_MainTex", m.GetTexture("_MainTex"));
                        if (m.HasProperty("_BumpMap") && m.GetTexture("_BumpMap") != null)
                        {
                            metal.SetTexture("_BumpMap", m.GetTexture("_BumpMap"));
                            // The Standard shader only samples _BumpMap with this keyword on.
                            metal.EnableKeyword("_NORMALMAP");
                        }
                        // Silvery steel through the Standard shader's metallic parameters.
                        metal.SetFloat("_Metallic", 0.85f);
                        metal.SetFloat("_Glossiness", 0.55f);
                        metal.color = new Color(0.78f, 0.80f, 0.86f, 1f);
                    }
                    else
                    {
                        // The fallback keeps the original shader and all its properties, only
                        // tinting _Color where it exists.
                        metal = new Material(m) { name = m.name + "_lynxsteel" };
                        if (metal.HasProperty("_Color"))
                            metal.color = new Color(0.62f, 0.66f, 0.72f, 1f);
                    }
                    return metal;
                }).ToArray();
            }
        }

        private static Shader FindStandardShader()
        {
            // Shader.Find returns null when the shader is not in the build.
            Shader standard = Shader.Find("Standard");
            if (standard != null) return standard;
            // Fall back to the shader of the smelter's default mesh.
            GameObject smelter = PrefabManager.Instance.GetPrefab("smelter");
            // Each step is null-checked, so any missing link yields null.
            Transform wall = smelter != null ? smelter.transform.Find("Worn/default") : null;
            Renderer rend = wall != null ? wall.GetComponent<Renderer>() : null;
            return rend != null && rend.sharedMaterial != null ? rend.sharedMaterial.shader : null;
        }

        /// <summary>
        /// Turns a cloned piece_chest_barrel into our container: our display name, 4x2
        /// slots, a shared empty "lid_none" object for both open and closed states, the
        /// LODGroup, lid states, LOD mesh and snow floor stripped; optionally the barrel
        /// mesh and its collider too.
        /// </summary>
        private static void PrepareContainerBase(GameObject go, string name, bool stripBarrelMesh)
        {
            Transform tr = go.transform;

            Container container = go.GetComponent<Container>();
            container.m_name = name;
            // 4 x 2 = 8 slots.
            container.m_width = 4;
            container.m_height = 2;
            GameObject lidless = new GameObject("lid_none");
            lidless.transform.SetParent(tr, false);
            // Both lid states point at one empty object, since the Open and Closed meshes are
            // destroyed below.
            container.m_open = lidless;
            container.m_closed = lidless;

            // The vanilla mesh group is "New": its LODGroup, the Open/Closed states and the
            // LOD mesh come out.
            Transform newRoot = tr.Find("New");
            if (newRoot != null)
            {
                LODGroup lods = newRoot.GetComponent<LODGroup>();
                // Unity's bool conversion is false for a missing or destroyed component.
                if (lods) Object.DestroyImmediate(lods);
                DestroyChild(newRoot, "Open");
                DestroyChild(newRoot, "Closed");
                DestroyChild(newRoot, "blackmetalchestLOD");
                if (stripBarrelMesh)
                {
                    DestroyChild(newRoot, "blackmetalchest");
                }
            }
            DestroyChild(tr, "floor_2x2_snow");
            if (stripBarrelMesh)
            {
                // The root "collider" goes only together with the barrel mesh, so the grinder
                // keeps it as its body collision.
                DestroyChild(tr, "collider");
            }

            Piece piece = go.GetComponent<Piece>();
            if (piece != null)
            {
                // The Piece gets the same name as the container, so both show the same text.
                piece.m_name = name;
            }
        }

        /// <summary>
        /// Copies the named child of a source prefab onto the new piece (see CopyTransform).
        /// A missing child is logged and replaced by an empty placeholder object.
        /// </summary>
        private static GameObject CopyChild(GameObject srcPrefab, string path, Transform parent,
            Vector3 pos, Vector3 euler, float scale)
        {
            Transform src = srcPrefab.transform.Find(path);
            // A missing child gives an empty, parented placeholder instead of null, so callers can
            // still use .transform and SetActive on the result. For example, "new/high" becomes
            // "missing_new_high".
            if (src == null)
            {
                Plugin.Log.LogWarning("Missing " + srcPrefab.name + "/" + path + "; skipping that visual");
                GameObject empty = new GameObject("missing_" + path.Replace('/', '_'));
                empty.transform.SetParent(parent, false);
                return empty;
            }
            return CopyTransform(src, parent, pos, euler, scale);
        }

        /// <summary>
        /// Instantiates a transform's object under the parent with the given local pose and
        /// scale, stripped of colliders, LOD groups, LOD children and scripts other than the
        /// light helpers, on the non-solid piece layer.
        /// </summary>
        private static GameObject CopyTransform(Transform src, Transform parent,
            Vector3 pos, Vector3 euler, float scale)
        {
            GameObject go = Object.Instantiate(src.gameObject, parent, false);
            // Drops the "(Clone)" suffix so the copy carries the source's name.
            go.name = src.name;
            // Forced active, since the source may be inactive. Callers that want it hidden switch
            // it off afterwards.
            go.SetActive(true);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(euler);
            // Scale is relative to the source: a source scale of 2 at 0.5 gives 1.
            go.transform.localScale = src.localScale * scale;
            foreach (Collider col in go.GetComponentsInChildren<Collider>(true))
            {
                Object.DestroyImmediate(col);
            }
            foreach (LODGroup lg in go.GetComponentsInChildren<LODGroup>(true))
            {
                Object.DestroyImmediate(lg);
            }
            // Low-detail children are dropped so only the main mesh remains.
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true).ToArray())
            {
                // Destroying a parent also destroys children already in the snapshot. Unity
                // reports those as null, so they are skipped.
                if (t == null || t == go.transform) continue;
                string n = t.name.ToLowerInvariant();
                // Matches "low", "lod" and names ending in "lod", ignoring case.
                if (n == "low" || n == "lod" || n.EndsWith("lod"))
                {
                    Object.DestroyImmediate(t.gameObject);
                }
            }
            // Only LightFlicker and LightLod stay; every other script is removed so the
            // copy is purely visual.
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Null covers components already destroyed and missing scripts.
                if (mb == null) continue;
                string type = mb.GetType().Name;
                // Compared by type name, so these two stay without their types being referenced
                // here.
                if (type != "LightFlicker" && type != "LightLod")
                {
                    Object.DestroyImmediate(mb);
                }
            }
            // Particles follow the copy's scale.
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = ps.main;
                // Hierarchy scaling lets the copy's scale factor resize the particles along with
                // the mesh.
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            // The non-solid layer means copies add looks but no collision. If that layer name is
            // unknown, layers stay as they are.
            SetLayerRecursive(go, LayerMask.NameToLayer("piece_nonsolid"));
            return go;
        }

        /// <summary>Plain display cylinder under the clone, given material, no collider.</summary>
        private static void AddCylinder(Transform parent, string name, Vector3 pos,
            Vector3 scale, Material mat)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            go.name = name;
            // CreatePrimitive adds a collider. It is removed so the mast adds no collision.
            Object.DestroyImmediate(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            // With no material found, the primitive keeps Unity's default material.
            if (mat != null) go.GetComponent<Renderer>().sharedMaterial = mat;
            go.layer = LayerMask.NameToLayer("piece_nonsolid");
        }

        private static Material FirstMaterial(GameObject prefab, string path)
        {
            Transform t = prefab.transform.Find(path);
            // Takes the first renderer at or below the path, inactive ones included, and gives
            // null when there is none.
            Renderer r = t != null ? t.GetComponentInChildren<Renderer>(true) : null;
            return r != null ? r.sharedMaterial : null;
        }

        /// <summary>Removes the named child if present.</summary>
        private static void DestroyChild(Transform parent, string name)
        {
            Transform t = parent.Find(name);
            if (t != null)
            {
                Object.DestroyImmediate(t.gameObject);
            }
        }

        private static void SetLayerRecursive(GameObject go, int layer)
        {
            // NameToLayer returns -1 for an unknown name, and then no layer is changed.
            if (layer < 0)
            {
                return;
            }
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }
        }
    }
}
