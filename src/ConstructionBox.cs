/*
 * Turns a grabbable box into a placement tool for a networked workstation. While a player carries
 * it, each frame projects a footprint of one, two or four grid cells in front of them, orients the
 * linked Constructable hologram and shows a GridHUD over those cells. Using the box while the HUD
 * reports the cells buildable packs the cell list and sends Construct to every client through the
 * server. Each client then builds the Constructable and plays a staged animation, after which the
 * owner destroys the box over the network. The constructable reference comes from
 * AttachConstructableRef, from instantiation data in OnPhotonInstantiate, or from Update
 * respawning the workstation when the reference is lost.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class ConstructionBox : GrabObject, IPunInstantiateMagicCallback {

    public string workstationPrefabName;
    public Text workstationNameLabel;
    public GameObject workstationNameParent;
    [HideInInspector]
    public Constructable constructable; //Constructable to be associated with ConstructionBox.
    [SerializeField, EventRef, FoldoutGroup("Audio")]
    private string offGridSFX;
    [SerializeField, EventRef, FoldoutGroup("Audio")]
    private string buildStartSFX;
    /// <summary>
    /// Recomputed every grabbed frame: it starts one unit in front of the box and is then shifted
    /// by footprint size, so after Update it is the shifted anchor and not the footprint centre.
    /// </summary>
    Vector3 gridPosition; //Position in which the constructable will be placed.
    Vector3 workstationPos; //Workstation model positioning.
    private GridHUD gridHUD; //Grid highlighting visualization.
    private ScannerEffectSystem scannerEffect;

    /// <summary>
    /// Cells of the current footprint, rebuilt each grabbed frame; StartUse packs exactly this
    /// list, so a use builds what the last Update previewed.
    /// </summary>
    private List<Cell> cellToConstruct;
    /// <summary>
    /// Set once Construct runs; from then on Update stops previewing and StartUse ignores further
    /// uses.
    /// </summary>
    private bool isConstructing;
    Animator animator;
    /// <summary>
    /// Guards HidePreview so its teardown runs once per shown preview; Update clears it whenever
    /// the hologram is shown.
    /// </summary>
    bool previewHidden;

    public override int grabPriority {
        get { return 6; }
    }

    /// <summary>
    /// Hook run on every client at the start of Construct, before the cells are unpacked; empty
    /// here and overridden by subclasses.
    /// </summary>
    public virtual void OnConstructionStart() {
    }

    public override void Start() {
        base.Start();

        cellToConstruct = new List<Cell>();

        //Instantiate and attach a grid being that will be highlighted.
        gridHUD = (Instantiate(Resources.Load("GridHUD"), transform.position, transform.rotation, transform) as GameObject).GetComponent<GridHUD>();
        // The HUD needs the constructable before the first preview; Update reassigns it each frame
        // in case the reference changes.
        gridHUD.constructable = constructable;

        animator = GetComponent<Animator>();

        workstationNameParent.SetActive(false);
    }

    public override void Update() {
        // If the box lost his scale.
        if (!isLostInSpace) {
            // Only the owning client pushes the scale back up, and only while the box is not lost
            // in space.
            if (transform.localScale.magnitude < originalScale.magnitude && photonView.IsMine) {
                transform.localScale = originalScale;
            }
        }

        UpdateHighlight();

        //If the box goes too low then it was lost in space.
        if (transform.position.y < -20f && !isLostInSpace) {
            LostInSpace();
        }

        //If it is constructing, early return.
        if (isConstructing) {
            // After Construct the coroutine owns the box, so none of the preview logic below may
            // touch the hologram or HUD.
            return;
        }

        //If was selected to be attached to a workstation but the workstation or constructable was destroyed, we restore his state to a whole ConstructionBox.
        if (constructable == null) {
            // Only the owner respawns the workstation prefab as a scene object, with this box's
            // view ID as instantiation data; the new Constructable and HUD start hidden so they
            // only appear as a preview while grabbed. Other clients keep returning here until
            // their reference is set.
            if (photonView.IsMine) {
                object[] instantiationData = { photonView.ViewID };
                var constructBoxClone = PhotonNetwork.InstantiateSceneObject(workstationPrefabName, transform.position, transform.rotation, data: instantiationData);
                constructable = constructBoxClone.GetComponent<Constructable>();
                gridHUD.constructable = constructable;

                gridHUD.gameObject.SetActive(false);
                constructable.gameObject.SetActive(false);
                workstationNameParent.SetActive(false);
            }
            return;
        }

        if (isBeingGrabbed) {
            animator.SetBool("On", true);
            gridHUD.whoIsConstructing = whoIsGrabbing;

            // If the grabber is aiming at a module that accepts this box, the box goes into that
            // module instead, so the placement preview is hidden.
            if (whoIsGrabbing.moduleInReach != null && whoIsGrabbing.moduleInReach.AcceptsItem(this)) {
                HidePreview();
                return;
            }

            cellToConstruct.Clear();

            //Calculates and snap the world position into positions in the grid.
            gridPosition = transform.position + transform.forward * 1f;
            // The point one unit ahead may lie in a different room than the grabber; then the
            // anchor falls back to the grabber's own position so it stays in the grabber's room.
            if (Singleton<RoomManager>.Instance.GetRoomFromConstructableCell(ConstructionGrid.WorldToGrid(gridPosition))
                != Singleton<RoomManager>.Instance.GetRoomFromConstructableCell(ConstructionGrid.WorldToGrid(whoIsGrabbing.transform.position))) {
                gridPosition = whoIsGrabbing.transform.position;
            }

            constructable.OnPreview(ConstructionGrid.WorldToGrid(gridPosition));
            
            if (constructable.canRotate) {
                // Skipped when the two positions coincide, since a zero look direction gives no
                // rotation.
                if (constructable.canRotate && whoIsGrabbing.transform.position != transform.position) {
                    constructable.transform.rotation = Quaternion.LookRotation((whoIsGrabbing.transform.position - transform.position), Vector3.up);
                }
                // Yaw is rounded to the nearest multiple of 90 to line up with the grid, e.g. 130
                // / 90 = 1.44, rounds to 1, giving 90 degrees.
                constructable.transform.eulerAngles = new Vector3(0, Mathf.RoundToInt(constructable.transform.eulerAngles.y / 90f) * 90f, 0);
            }

            // Snapped yaw captured before wall handling so the wall candidates are scored against
            // it.
            Vector3 previousRotation = constructable.transform.eulerAngles;

            // Wall pieces must face a wall: each neighbouring wall cell of the built room proposes
            // a yaw (above 180, right 270, below 0, left 90).
            if (constructable.constructionTier == ModuleTier.Wall) {
                var snappedGridPosition = ConstructionGrid.WorldToGrid(gridPosition);
                List<Vector3> possibleYRotations = new List<Vector3>();

                var room = Singleton<RoomManager>.Instance.GetRoomThatContains(gridPosition, ConstructableTagStatus.Built);
                if (room != null) {
                    if (room.wallCellsHashSet.Contains(snappedGridPosition + Vector2.up)) {
                        possibleYRotations.Add(new Vector3(0f, 180f, 0f));
                    }
                    if (room.wallCellsHashSet.Contains(snappedGridPosition + Vector2.right)) {
                        possibleYRotations.Add(new Vector3(0f, 270, 0f));
                    }
                    if (room.wallCellsHashSet.Contains(snappedGridPosition + Vector2.down)) {
                        possibleYRotations.Add(new Vector3(0f, 0, 0));
                    }
                    if (room.wallCellsHashSet.Contains(snappedGridPosition + Vector2.left)) {
                        possibleYRotations.Add(new Vector3(0f, 90, 0));
                    }

                    // Picks the candidate with the smallest plain absolute yaw difference, without
                    // wrap-around, and ties keep the earlier one; e.g. current 90 with candidates
                    // 180 and 0 scores 90 each, so 180 wins.
                    if (possibleYRotations.Count > 0) {
                        var nextAngleToUse = possibleYRotations[0];
                        var nextAngleDistToCurrentAngle = Mathf.Abs(nextAngleToUse.y - previousRotation.y);
                        foreach (var possibleAngle in possibleYRotations) {
                            var newNextDist = Mathf.Abs(possibleAngle.y - previousRotation.y);
                            if (newNextDist < nextAngleDistToCurrentAngle) {
                                nextAngleToUse = possibleAngle;
                                nextAngleDistToCurrentAngle = newNextDist;
                            }
                        }
                        constructable.transform.eulerAngles = nextAngleToUse;
                    }
                }
            }

            //Only one cell.
            if (constructable.constructionSize == ModuleSize.Small) {
                cellToConstruct.Add(ConstructionGrid.WorldToGrid(gridPosition));
            }
            //Two cells side by side.
            else if (constructable.constructionSize == ModuleSize.Medium) {
                // Shifting half a cell toward the piece's left puts the two cells on either side
                // of the original point along its right axis.
                gridPosition += -constructable.transform.right * ConstructionGrid.cellsize / 2f;
                cellToConstruct.Add(ConstructionGrid.WorldToGrid(gridPosition));
                cellToConstruct.Add(ConstructionGrid.WorldToGrid(gridPosition + constructable.transform.right * ConstructionGrid.cellsize));
            }
            //Square of 2x2.
            else if (constructable.constructionSize == ModuleSize.Large) {
                // Shifting half a cell left and half forward, then taking that cell, the one to
                // its right, the one behind and the diagonal, makes the 2x2 square surround the
                // original point.
                gridPosition += -constructable.transform.right * ConstructionGrid.cellsize / 2f + constructable.transform.forward * ConstructionGrid.cellsize / 2f;
                cellToConstruct.Add(ConstructionGrid.WorldToGrid(gridPosition));
                cellToConstruct.Add(ConstructionGrid.WorldToGrid(gridPosition + constructable.transform.right * ConstructionGrid.cellsize));
                cellToConstruct.Add(ConstructionGrid.WorldToGrid(gridPosition + -constructable.transform.forward * ConstructionGrid.cellsize));
                cellToConstruct.Add(ConstructionGrid.WorldToGrid(gridPosition + constructable.transform.right * ConstructionGrid.cellsize + -constructable.transform.forward * ConstructionGrid.cellsize));
            }


            // The hologram and name label sit at the average of the cell centres; e.g. cells (0,0)
            // and (1,0) give x = 0.5 * cellsize.
            Vector3 medianPosition = Vector3.zero;
            foreach (var cell in cellToConstruct) {
                medianPosition += ConstructionGrid.GridToWorld(cell);
            }
            medianPosition /= cellToConstruct.Count;

            //Show the hologram.
            gridHUD.gameObject.SetActive(true);
            // Detached so the HUD stays aligned to the world grid instead of following the box's
            // rotation and scale; HidePreview reparents it.
            gridHUD.transform.parent = null;
            gridHUD.transform.localScale = (Vector3.one * ConstructionGrid.cellsize);
            gridHUD.transform.eulerAngles = Vector3.zero;
            // SnapToGrid rounds relative to the ConstructionGrid's own transform, whereas
            // WorldToGrid rounds from the world origin.
            gridHUD.transform.position = ConstructionGrid.SnapToGrid(gridPosition);
            gridHUD.constructable = constructable;
            gridHUD.UpdateHUD(cellToConstruct);

            previewHidden = false;

            constructable.gameObject.SetActive(true);
            constructable.transform.position = medianPosition;

            workstationNameParent.SetActive(true);
            // Localization key is "Furniture-" plus the constructable's ObjectId, shown
            // uppercased.
            workstationNameLabel.text = Singleton<Localization>.Instance.Get("Furniture-" + constructable.ObjectId).ToUpper();
            workstationNameParent.transform.position = medianPosition;
            constructable.UpdateHighlight();
        } else {
            HidePreview();
        }
    }

    [PunRPC]
    public void SetPrefabName(string name) {
        // Sets which prefab Update respawns when the constructable reference is lost.
        workstationPrefabName = name;
    }

    /// <summary>
    /// Called every frame the box is not previewing; the flag makes the teardown run only on the
    /// first such frame, putting the HUD back under the box and hiding it, the hologram and the
    /// label.
    /// </summary>
    void HidePreview() {
        if (!previewHidden) {
            previewHidden = true;
        } else {
            return;
        }

        animator.SetBool("On", false);

        gridHUD.whoIsConstructing = null;
        gridHUD.transform.parent = transform;
        gridHUD.transform.eulerAngles = Vector3.zero;
        gridHUD.transform.localScale = (Vector3.one * ConstructionGrid.cellsize);
        gridHUD.gameObject.SetActive(false);
        constructable.gameObject.SetActive(false);
        workstationNameParent.SetActive(false);
    }

    [PunRPC]
    public override void StartUse(Vector3 direction, PhotonMessageInfo info) {
        if (isConstructing) {
            return;
        }

        // Only the owner decides; it refreshes the HUD against the current cells so canBuild
        // reflects them before committing.
        if (photonView.IsMine) {
            //Construct and orient the constructable being if possible.
            gridHUD.UpdateHUD(cellToConstruct);
            if (constructable != null && gridHUD.gameObject.activeSelf && gridHUD.canBuild) {
                // Cells are flattened into x,y pairs of shorts for the RPC, e.g. (3,4),(4,4)
                // becomes [3,4,4,4]; Construct rebuilds them pairwise.
                short[] position = new short[cellToConstruct.Count * 2];
                int index = 0;
                foreach (Cell c in cellToConstruct) {
                    position[index++] = c.x;
                    position[index++] = c.y;
                }
                // AllViaServer delivers the build to every client, the owner included, so all run
                // Construct with the same pose and cells.
                photonView.RPC("Construct", RpcTarget.AllViaServer, constructable.transform.position, constructable.transform.rotation, position);
            } else {
                AudioManager.PlayOneShot(offGridSFX, gridHUD.transform.position);
            }
        }
        base.StartUse(direction, info);
    }

    [PunRPC]
    public void Construct(Vector3 position, Quaternion rotation, short[] cells) {
        // Ignores a second Construct for a constructable that is already building.
        if (constructable.isConstructing) {
            return;
        }

        OnConstructionStart();

        List<Cell> cells2 = new List<Cell>();
        for (int i = 0; i < cells.Length; i += 2) {
            Cell c = new Cell(cells[i], cells[i + 1]);
            cells2.Add(c);
        }

        gridHUD.gameObject.SetActive(false);
        workstationNameParent.SetActive(false);

        // Only a grab by a PlayerCharacter counts toward that player's workstations-constructed
        // stat.
        if (whoIsGrabbing is PlayerCharacter) {
            Singleton<PlayerStatsManager>.Instance.UpdateTracking((whoIsGrabbing as PlayerCharacter).playerIDLocal,
                StatType.WorkstationsConstructed,
                1);
        }

        AudioManager.PlayOneShot(buildStartSFX, gridHUD.transform.position);

        constructable.cellsToConstruct = cells2;
        constructable.Construct(position, rotation);
        Ungrab();
        // Set after Ungrab; the coroutine then strips grab, collider and physics from the box.
        isConstructing = true;
        StartCoroutine(AnimateConstruction(position, rotation));
    }

    [PunRPC]
    public void FixNetworkPosition(Vector3 position, Quaternion rotation) {
        // Sent by the owner to the other clients after the first animation stage, overwriting
        // their constructable pose with the owner's build pose.
        constructable.transform.position = position;
        constructable.transform.rotation = rotation;
    }

    /// <summary>
    /// Runs on every client: the box is frozen at the build pose, stage 1 plays with the model
    /// hidden for 0.6 s, stage 2 shows the model until building ends, stage 3 starts the scanner
    /// effect, and 2 s later the owner destroys the box across the network.
    /// </summary>
    IEnumerator AnimateConstruction(Vector3 position, Quaternion rotation) {
        canBeGrabbed = false;
        GetComponent<Collider>().enabled = false;
        Destroy(GetComponent<Rigidbody>());
        highlighter.enabled = false;
        transform.rotation = rotation;
        transform.position = position;

        animator.SetInteger("Stages", 1);

        constructable.modelReference.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.6f);
        if (photonView.IsMine) {
            photonView.RPC("FixNetworkPosition", RpcTarget.Others, position, rotation);
        }

        constructable.modelReference.gameObject.SetActive(true);

        animator.SetInteger("Stages", 2);

        // Polls once per frame until the constructable reports it is no longer constructing.
        while (constructable.isConstructing) {
            yield return 1;
        }

        animator.SetInteger("Stages", 3);

        ScannerEffectSystem.Instance.StartScanner(this.transform.position);

        yield return new WaitForSeconds(2f);

        if (photonView.IsMine) {
            PhotonNetwork.Destroy(photonView);
        }
    }

    private void OnDestroy() {
        // The HUD may be detached from the box while previewing, so it is destroyed explicitly
        // rather than with the box's children.
        if (gridHUD) Destroy(gridHUD.gameObject);
    }

    public void AttachConstructableRef(Constructable c) {
        this.constructable = c;
        // Links the box to a constructable and puts it into hologram mode for previewing.
        constructable.SetHologramMode(true);
    }

    void IPunInstantiateMagicCallback.OnPhotonInstantiate(PhotonMessageInfo info) {
        object[] data = photonView.InstantiationData;
        // When present, slot 0 of the instantiation data holds the view ID of the constructable to
        // link; the box takes that view's Constructable and copies its ObjectId.
        if (data != null && data.Length > 0) {
            PhotonView worksatationConstructablePV = PhotonView.Find((int)data[0]);
            this.constructable = worksatationConstructablePV.GetComponent<Constructable>();
            ObjectId = constructable.ObjectId;
        }
    }
}
