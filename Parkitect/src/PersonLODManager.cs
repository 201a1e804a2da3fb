/*
 * Decides for each visible person whether they are drawn by their own animator-driven renderer or
 * by prebaked per-frame meshes, and draws the baked ones either at once or batched for GPU
 * instancing. A pass runs clear(), then add() for each visible person, then draw(). clear() resets
 * the per-pass counters and instance counts but keeps the allocated batch arrays. add() picks a
 * clip from the person's sitting, walking and carrying state, advances the person's baked clock
 * and poses the head and hands. It then either records the frame's mesh in the BatchMeshEntry for
 * that mesh or issues Graphics.DrawMesh, and draw() later submits each entry in chunks of up to
 * 1023 instances.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersonLODManager {
    /// <summary>
    /// Collects one pass's instances of a single mesh into parallel fixed-size layers of transforms
    /// and colour vectors; slot k of every list belongs to the same person, and draw() sends one
    /// layer per instanced call.
    /// </summary>
    private class BatchMeshEntry {
        /// <summary>
        /// Graphics.DrawMeshInstanced accepts at most 1023 instances per call, so each layer array
        /// holds exactly that many.
        /// </summary>
        public const int maxInstancingListSize = 1023;
        
        public Mesh mesh;
        public Material material;

        /// <summary>
        /// Number of filled slots across all layers; only the first instanceCount slots are drawn,
        /// so stale entries beyond it are ignored.
        /// </summary>
        public int instanceCount = 0;
        public List<Matrix4x4[]> transforms = new List<Matrix4x4[]>();
        public List<Vector4[]> color = new List<Vector4[]>();
        public List<Vector4[]> customColor1 = new List<Vector4[]>();
        public List<Vector4[]> customColor2 = new List<Vector4[]>();
        public List<Vector4[]> customColor3 = new List<Vector4[]>();
        public List<Vector4[]> customColor4 = new List<Vector4[]>();

        public void add(Matrix4x4 transform, MaterialPropertyBlock materialPropertyBlock) {
            // Maps the running count to a layer and slot: with instanceCount 1023, layer is 1 and
            // index is 0, which is the first slot of the second layer.
            int currentLayer = Mathf.FloorToInt((this.instanceCount / maxInstancingListSize));

            // Layers are only ever appended, never removed, so after clear() later passes reuse
            // arrays already allocated.
            if (currentLayer >= this.transforms.Count) {
                this.transforms.Add(new Matrix4x4[maxInstancingListSize]);
                this.color.Add(new Vector4[maxInstancingListSize]);
                this.customColor1.Add(new Vector4[maxInstancingListSize]);
                this.customColor2.Add(new Vector4[maxInstancingListSize]);
                this.customColor3.Add(new Vector4[maxInstancingListSize]);
                this.customColor4.Add(new Vector4[maxInstancingListSize]);
            }

            int currentIndex = this.instanceCount % maxInstancingListSize;
            this.transforms[currentLayer][currentIndex] = transform;
            
            // Reads the person's colours by property ID; the static IDs are set in the
            // PersonLODManager constructor, so one must be constructed before any add.
            this.color[currentLayer][currentIndex] = materialPropertyBlock.GetVector(colorID);
            this.customColor1[currentLayer][currentIndex] = materialPropertyBlock.GetVector(customColor1ID);
            this.customColor2[currentLayer][currentIndex] = materialPropertyBlock.GetVector(customColor2ID);
            this.customColor3[currentLayer][currentIndex] = materialPropertyBlock.GetVector(customColor3ID);
            this.customColor4[currentLayer][currentIndex] = materialPropertyBlock.GetVector(customColor4ID);

            this.instanceCount++;
        }

        /// <summary>
        /// Resets only the count; the layer arrays stay allocated and are overwritten by the next
        /// add calls.
        /// </summary>
        public void clear() {
            this.instanceCount = 0;
        }
    }

    private struct DrawCallData {
        public Transform transform;
        public Mesh mesh;
        public Material material;
        public MaterialPropertyBlock materialPropertyBlock;
    }

    /// <summary>
    /// When set, these replace the collection's material on the non-instanced and the instanced
    /// path respectively.
    /// </summary>
    public Material overridePersonMaterial;
    public Material overridePersonMaterialInstanced;

    private List<DrawCallData> drawCallData = new List<DrawCallData>();

    private List<BatchMeshEntry> batchMeshEntries = new List<BatchMeshEntry>();
    /// <summary>
    /// Finds the batch for a mesh in constant time, while batchMeshEntries holds the same entries
    /// for iteration in clear and draw.
    /// </summary>
    private Dictionary<Mesh, BatchMeshEntry> meshBatchEntryAssoc = new Dictionary<Mesh, BatchMeshEntry>();

    /// <summary>
    /// Per-pass counters reset by clear(); visiblePeopleCount also scales the bake caps in add as
    /// it grows during the pass.
    /// </summary>
    private int visiblePeopleCount = 0;
    private int lodedPeopleCount = 0;
    private int requestedLodCount = 0;

    private const float bigCrowdSize = 200;
    /// <summary>
    /// Evaluates to 25, so 1f / requiredFPS is a frame-time budget of 0.04 s.
    /// </summary>
    private const float requiredFPS = 1f / 0.04f;
    /// <summary>
    /// These fractions cap how many people may switch to or from baked animations in one pass,
    /// relative to the people counted so far, which spreads large switches over several frames.
    /// </summary>
    private const float maxBakingScale = 0.04f; // 4%
    private const float maxUnbakingScale = 0.02f; // 2%

    /// <summary>
    /// Switches made in the current pass, compared against the caps above.
    /// </summary>
    private int bakeAdditions = 0;
    private int bakeRemovals = 0;

    private static int colorID;
    private static int customColor1ID;
    private static int customColor2ID;
    private static int customColor3ID;
    private static int customColor4ID;

    private MaterialPropertyBlock materialPropertyBlock;

    /// <summary>
    /// Resolves the shader property IDs into static fields shared by every instance and used by
    /// BatchMeshEntry.add and draw.
    /// </summary>
    public PersonLODManager() {
        this.materialPropertyBlock = new MaterialPropertyBlock();
        colorID = Shader.PropertyToID("_Color");
        customColor1ID = Shader.PropertyToID("_CustomColor1");
        customColor2ID = Shader.PropertyToID("_CustomColor2");
        customColor3ID = Shader.PropertyToID("_CustomColor3");
        customColor4ID = Shader.PropertyToID("_CustomColor4");
    }

    /// <summary>
    /// Must run before each pass of add calls; without it, counters, caps and instance counts would
    /// carry over and keep growing.
    /// </summary>
    public void clear() {
        this.drawCallData.Clear();
        this.bakeAdditions = 0;
        this.bakeRemovals = 0;
        this.lodedPeopleCount = 0;
        this.visiblePeopleCount = 0;
        this.requestedLodCount = 0;
        foreach (var batch in this.batchMeshEntries) {
            batch.clear();
        }
    }

    /// <summary>
    /// Returns early without drawing for a person whose own renderer is enabled, unless baking is
    /// forced; otherwise draws or records one baked mesh frame and counts the person as loded.
    /// </summary>
    public void add(Person person, bool tryToUseMeshAnimation, bool forceAdd = false) {
        this.visiblePeopleCount++;

        // Forced people skip the switching logic and the renderer check below, so they are drawn
        // baked every time.
        bool forceBaked = forceAdd || Global.PERSON_FORCE_BAKED_ANIMATIONS;

        if (!forceBaked) {
            bool preferBaked = tryToUseMeshAnimation;
            // Past 200 visible people, anyone whose behaviour allows baked animations is treated
            // as preferring them even when the caller did not ask.
            if (this.visiblePeopleCount > bigCrowdSize && !tryToUseMeshAnimation &&
                person.currentBehaviour.canUseBakedAnimations()) {
                preferBaked = true;
            }

            // Switches to baked when baking is preferred and the smoothed frame time exceeds 0.04
            // s, or regardless of preference when the person is in distance band 2 or further.
            if ((preferBaked && Time.smoothDeltaTime > 1f / requiredFPS) ||
                person.distanceBandIndex >= 2) {
                // Additions are capped at the larger of 1 and 4% of people counted so far: at the
                // 100th person the cap is 4, at the 500th it is 20.
                if (!person.useBakedAnimations &&
                    this.bakeAdditions < Mathf.Max(1, this.visiblePeopleCount * maxBakingScale)) {
                    person.useBakedAnimations = true;
                    this.bakeAdditions++;
                }
            } else if (person.useBakedAnimations) {
                // Switches back only once frame time drops below 1 / (25 * 1.15), about 0.0348 s,
                // leaving a gap under the 0.04 s bake threshold so people do not flip every frame;
                // a behaviour that no longer allows baking also triggers the switch.
                if (Time.smoothDeltaTime < 1f / (requiredFPS * 1.15f) || !person.currentBehaviour.canUseBakedAnimations()) {
                    // Removals are capped at the larger of 1 and 2% of people counted so far.
                    if (this.bakeRemovals < Mathf.Max(1, this.visiblePeopleCount * maxUnbakingScale)) {
                        person.useBakedAnimations = false;
                        this.bakeRemovals++;
                    }
                }
            }

            // People drawn by their own renderer stop here, already counted in visiblePeopleCount.
            if (person.rendererEnabled) {
                return;
            }
        }

        // Falls back to the shared default collection when the person has none.
        MeshAnimationCollection meshAnimations = person.meshAnimations;
        if (meshAnimations == null) {
            meshAnimations = ScriptableSingleton<AssetManager>.Instance.defaultPersonMeshAnimations;
        }

        // Standing without items is the default; the branches below override it, with sitting
        // checked before walking and walking before standing.
        MeshAnimation animationFrames = meshAnimations.standingAnimationMeshes;

        bool isCarryingRight = person.animator.GetBool(Person.animationParamIsCarryingItemInRightHand);
        bool isCarryingLeft = person.animator.GetBool(Person.animationParamIsCarryingItemInLeftHand);
        bool isCarryingTool = person.animator.GetBool(Person.animationParamIsCarryingToolInRightHand);
        bool isCarryingDelivery = person.animator.GetBool(Person.animationParamIsCarryingDelivery);

        if (person.SittingOn != null) {
            animationFrames = meshAnimations.sittingAnimationMeshes;

            // In each group, carrying in both hands is checked before either single hand.
            if (isCarryingRight && isCarryingLeft) {
                animationFrames = meshAnimations.sittingBothHandsAnimationMeshes;
            }
            else if (isCarryingRight) {
                animationFrames = meshAnimations.sittingRightHandAnimationMeshes;
            }
            else if (isCarryingLeft) {
                animationFrames = meshAnimations.sittingLeftHandAnimationMeshes;
            }
        }
        else if (person.walkingSpeed > 0) {
            // While walking, a tool overrides every other carrying and unwell state.
            if (isCarryingTool) {
                animationFrames = meshAnimations.walkingToolAnimationMeshes;
            }
            else if (!isCarryingDelivery && person.animator.GetBool(Person.animationParamIsUnwell)) {
                // The tired walk is used only when the person is unwell and not carrying a
                // delivery.
                animationFrames = meshAnimations.walkingTiredAnimationMeshes;

                if (isCarryingRight && isCarryingLeft) {
                    animationFrames = meshAnimations.walkingTiredBothHandsAnimationMeshes;
                }
                else if (isCarryingRight) {
                    animationFrames = meshAnimations.walkingTiredRightHandAnimationMeshes;
                }
                else if (isCarryingLeft) {
                    animationFrames = meshAnimations.walkingTiredLeftHandAnimationMeshes;
                }
                else if (isCarryingTool) {
                    animationFrames = meshAnimations.walkingTiredToolAnimationMeshes;
                }
            }
            else {
                animationFrames = meshAnimations.walkingAnimationMeshes;

                if (isCarryingRight && isCarryingLeft) {
                    animationFrames = meshAnimations.walkingBothHandsAnimationMeshes;
                }
                else if (isCarryingRight) {
                    animationFrames = meshAnimations.walkingRightHandAnimationMeshes;
                }
                else if (isCarryingLeft) {
                    animationFrames = meshAnimations.walkingLeftHandAnimationMeshes;
                }
                else if (isCarryingDelivery) {
                    animationFrames = meshAnimations.walkingCrateAnimationMeshes;
                }
            }
        }
        else if (isCarryingRight && isCarryingLeft) {
            animationFrames = meshAnimations.standingBothHandsAnimationMeshes;
        }
        else if (isCarryingRight) {
            animationFrames = meshAnimations.standingRightHandAnimationMeshes;
        }
        else if (isCarryingLeft) {
            animationFrames = meshAnimations.standingLeftHandAnimationMeshes;
        }
        else if (isCarryingTool) {
            animationFrames = meshAnimations.standingToolAnimationMeshes;
        }

        // The baked clock advances by frame time scaled by the clip's speed and is stored on the
        // person, so each person keeps its own phase across passes.
        person.bakedAnimationTime += Time.deltaTime * animationFrames.animationSpeed;
        // Converts clip time to a stored frame: time 0.5 with 30 original frames gives 15,
        // frameReduction 2 gives 7, decisionFrameOffset 3 gives 10, and modulo 15 stored frames
        // stays 10. People with different offsets on the same clip show different poses.
        var meshData = animationFrames.frameData[
            (Mathf.FloorToInt(person.bakedAnimationTime * animationFrames.originalFrameCount) /
             animationFrames.frameReduction + person.decisionFrameOffset) %
            animationFrames.frameData.Length];

        // Moves the head and, when something is held, the matching hand or crate attachment to the
        // pose stored for this frame, so attachments line up with the baked mesh.
        setTransform(person.head, meshData.headTransform);

        if (isCarryingRight || isCarryingTool) {
            setTransform(person.rightHandTransform, meshData.rightHandTransform);
        }

        if (isCarryingLeft) {
            setTransform(person.leftHandTransform, meshData.leftHandTransform);
        }

        if (isCarryingDelivery) {
            // Only a Handyman has a crate attachment; other people carrying a delivery get no
            // crate pose.
            Handyman handyman = person as Handyman;
            if (handyman != null) {
                setTransform(handyman.crateAttachment, meshData.crateAttachmentTransform);
            }
        }

        // With instancing, the frame is only recorded here and drawn later by draw(); without it,
        // the mesh is drawn immediately.
        if (SystemInfo.supportsInstancing) {
            BatchMeshEntry entry;
            if (!this.meshBatchEntryAssoc.TryGetValue(meshData.mesh, out entry)) {
                entry = new BatchMeshEntry();
                entry.mesh = meshData.mesh;
                // The batch takes its material from the first person whose frame uses this mesh,
                // and later people with the same mesh share it.
                entry.material = meshAnimations.materialInstanced;
                this.batchMeshEntries.Add(entry);
                this.meshBatchEntryAssoc.Add(meshData.mesh, entry);
            }

            // Copies the person's colours out of their block, since one instanced call takes a
            // single block for all its instances.
            entry.add(person.transform.localToWorldMatrix, person.bodyMaterialProperties);
        }
        else {
            Material material = meshAnimations.material;

            if (this.overridePersonMaterial != null) {
                material = this.overridePersonMaterial;
            }

            // Draws on layer 0 to all cameras, submesh 0, with shadow casting off and shadow
            // receiving on.
            Graphics.DrawMesh(meshData.mesh,
                person.transform.localToWorldMatrix,
                material, 0, null, 0, person.bodyMaterialProperties, false, true);
        }

        // Counts people drawn baked, for the debug display.
        this.lodedPeopleCount++;
    }

    /// <summary>
    /// Does nothing without instancing support, because add already drew those meshes with
    /// Graphics.DrawMesh.
    /// </summary>
    public void draw() {
        if (SystemInfo.supportsInstancing) {
            foreach (var batch in this.batchMeshEntries) {
                if (batch.instanceCount > 0) {
                    Material material = batch.material;

                    if (this.overridePersonMaterialInstanced != null) {
                        material = this.overridePersonMaterialInstanced;
                    }

                    // Ceiling division: 2050 instances give 2049 / 1023 + 1 = 3 calls of 1023,
                    // 1023 and 4 instances.
                    int batches = (batch.instanceCount - 1) / BatchMeshEntry.maxInstancingListSize + 1;
                    for (int i = 0; i < batches; ++i) {
                        int batchSize = Mathf.Min(BatchMeshEntry.maxInstancingListSize, batch.instanceCount - i * BatchMeshEntry.maxInstancingListSize);
                        // One shared block is refilled with each layer's colour arrays just before
                        // the call that uses them.
                        this.materialPropertyBlock.SetVectorArray(colorID, batch.color[i]);
                        this.materialPropertyBlock.SetVectorArray(customColor1ID, batch.customColor1[i]);
                        this.materialPropertyBlock.SetVectorArray(customColor2ID, batch.customColor2[i]);
                        this.materialPropertyBlock.SetVectorArray(customColor3ID, batch.customColor3[i]);
                        this.materialPropertyBlock.SetVectorArray(customColor4ID, batch.customColor4[i]);

                        Graphics.DrawMeshInstanced(batch.mesh,
                            0,
                            material,
                            batch.transforms[i],
                            batchSize,
                            this.materialPropertyBlock);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets only local position and rotation, leaving scale untouched.
    /// </summary>
    private void setTransform(Transform transform, MeshAnimation.MeshAnimationFrameData.TransformData transformData) {
        transform.localPosition = transformData.localPosition;
        transform.localRotation = transformData.localRotation;
    }

    /// <summary>
    /// The animator count is visible minus loded, which is exactly the people who returned early
    /// because their own renderer is enabled.
    /// </summary>
    public void drawDebugUI() {
        GUILayout.Label("PersonLODManager");
        GUILayout.Label($"People on screen: {this.visiblePeopleCount}");
        GUILayout.Label($"People requesting mesh animations: {this.requestedLodCount}");
        GUILayout.Label($"People using mesh animations: {this.lodedPeopleCount}");
        GUILayout.Label($"People using animator: {this.visiblePeopleCount - this.lodedPeopleCount}");
        GUILayout.Label($"Smooth FPS: {1F / Time.smoothDeltaTime}");
    }
}
