/*
 * Runs a card drag, but only while a match has started. OnBeginDrag stores the dragged button in
 * static state and spawns preview objects: a model and spawn particle for unit or command cards,
 * plus a range indicator for any card. Each OnDrag moves these to the ground point under the
 * pointer, shifted by dragOffset. OnEndDrag passes the drop to the CardSelection receiver, then
 * ClearDragData destroys the previews. The static isDragging flag is shared with DragHandler,
 * which refuses to start item drags while it is set, and with DragDropRoot.ClearAll, which resets
 * it. ClearDragData also runs when the match is not running, when drag is disabled, and on
 * application pause.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CharacterModule;
using CommandModule;

/// <summary>
/// This class implements the dragging interface over a button (Card Selection Button)
/// When the player long-press on a card, this components componse the drag object instance from it.
/// The drag object is a duplicate or clone of the unit that will be deployed by this card selection
/// </summary>
public partial class CardSelectionDragDrop : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    /// <summary>
    /// When false, StartDragging returns at once, so no previews are spawned and isDragging stays
    /// false. OnEndDrag still forwards the drop to DropEndReceive with whatever dragged button is
    /// stored.
    /// </summary>
    public bool cloneOnDrag = false;
    public CardSelection DropEndReceive;

    /// <summary>
    /// Static, so only one card drag is tracked across all instances; OnBeginDrag ignores new drags
    /// while this is true.
    /// </summary>
    public static  bool                     isDragging = false;
    /// <summary>
    /// Static reference to the dragged button; ResetDrag uses it to reach the instance that owns
    /// the previews.
    /// </summary>
    public static  CardSelectionButton      _draggedCardSelectionButton;
    private CharacterManager.SquadTypes _draggedCardCharacterType = CharacterManager.SquadTypes.NONE;

    private CommandManager.CommandTypes _draggedCardCommandType = CommandManager.CommandTypes.NONE;

    /// <summary>
    /// Set in StartDragging to pick the ground-raycast movement path in OnDrag; when both this and
    /// _isCommandPreview are false, the 2D plane path is used instead.
    /// </summary>
    protected bool _isCharacterPreview = false;

    protected bool _isCommandPreview = false;
    /// <summary>
    /// Passed to RangeIndicatorDragObject.InstantiateRangeIndicator when a drag starts.
    /// </summary>
    public GameObject RangeIndicatorPrefab;
    private GameObject SpawnIndicatorModel, SpawnIndicatorParticle, RangeIndicator;

    /// <summary>
    /// Read from GameConfig on every access and added to the pointer's screen position, so with the
    /// defaults (0, 50) previews sit 50 pixels above the pointer.
    /// </summary>
    private Vector2 dragOffset
    {
        get
        {
            return new Vector2(GameConfig.GetConfigValue("DRAGGING_OFFSET_X", 0f), GameConfig.GetConfigValue("DRAGGING_OFFSET_Y", 50f));
        }
    }

    /// <summary>
    /// When false, OnBeginDrag and OnDrag do nothing, and OnEndDrag only clears the drag data.
    /// </summary>
    public bool         dragEnable = true;
    /// <summary>
    /// Static entry point for clearing the current drag from elsewhere; it does nothing if no
    /// button is stored or the button has no CardSelectionDragDrop.
    /// </summary>
    internal static void ResetDrag()
    {
        if (_draggedCardSelectionButton == null)
            return;

        var drag = _draggedCardSelectionButton.GetComponent<CardSelectionDragDrop>();

        if (drag == null)
            return;

        drag.ClearDragData();
    }

    /// <summary>
    /// Folder prefixes that are joined with the names from CharacterPreviewPath and
    /// CommandPreviewPath for Resources.Load.
    /// </summary>
    private readonly string _previewCharactersResourcePath = "Characters/SpawnPreviews/";
    private readonly string _previewCommandsResourcePath   = "CommandAgents/Previews/";

    #region CARD_MOBILE_DRAG
    /// <summary>
    /// The rectangle used to turn screen points into world points in SetDraggedPosition; it is
    /// chosen in StartDragging and can be replaced by the hovered rectangle.
    /// </summary>
    private RectTransform m_DraggingPlane;

    public bool dragOnSurfaces = true;

    /// <summary>
    /// Pausing the app ends any drag in progress: the flags are reset and all preview objects are
    /// destroyed.
    /// </summary>
    private void OnApplicationPause(bool state)
    {
        ClearDragData();
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // The checks run in order: no overlapping drag, a MatchManager must exist, and its match
        // must have started.
        if (isDragging)
            return;

        if (MatchManager.instance == null)
            return;

        if (!MatchManager.instance.matchStarted)
            return;

        if (dragEnable)
        {
            StartDragging(eventData);
        }
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        if (MatchManager.instance == null || !MatchManager.instance.matchStarted)
            return;

        if (!dragEnable)
            return;

        if (eventData == null)
            return;

        // Cards without a preview move on the UI plane; unit and command cards follow a ground
        // raycast instead.
        if (!_isCharacterPreview && !_isCommandPreview)
        {
            SetDraggedPosition(eventData);
        }
        else
        {
            SetPreviewDraggedPosition(eventData);
        }

        // For unit cards, the cost frame is refreshed on every drag event using the deploy cost of
        // the dragged card's type.
        if (_isCharacterPreview && BattleHUD.Instance != null && _draggedCardSelectionButton != null)
        {
            BattleHUD.Instance.ShowManpowerCostFrame(true, CharacterManager.GetDeployCost(_draggedCardSelectionButton._card.Type));
        }
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        // If the match is not running or drag is disabled, the drag is discarded without telling
        // the receiver.
        if (MatchManager.instance == null || !MatchManager.instance.matchStarted || !dragEnable)
        {
            ClearDragData();
            return;
        }

        // A null event returns before ClearDragData, so the previews and static state stay in
        // place.
        if (eventData == null)
            return;

        // Command and plain cards go to OnDragEnd together with the screen offset. Unit cards go
        // to OnUnitDragEnd without the offset.
        if (!_isCharacterPreview)
        {
            DropEndReceive.OnDragEnd(eventData, _draggedCardSelectionButton, dragOffset);
        }
        else
        {
            DropEndReceive.OnUnitDragEnd(eventData, _draggedCardSelectionButton);
        }

        ClearDragData();

        if (BattleHUD.Instance != null)
        {
            BattleHUD.Instance.ShowManpowerCostFrame(false);
        }
    }

    public void StartDragging(PointerEventData data)
    {
        if (!cloneOnDrag)
            return;

        // This flag is set before the button lookup, so it stays true even if that lookup returns
        // early.
        isDragging = true;
        if (SpawnIndicatorModel != null)
        {
            Debug.LogError("Model exists");
        }

        // The button is stored in the static field, which makes it visible to ResetDrag and
        // OnEndDrag.
        _draggedCardSelectionButton = GetComponent<CardSelectionButton>();
        if (_draggedCardSelectionButton == null)
            return;

        _draggedCardCharacterType = _draggedCardSelectionButton.TypeUnit;
        _draggedCardCommandType   = _draggedCardSelectionButton.TypeCommand;

        if (_draggedCardCharacterType != CharacterManager.SquadTypes.NONE)
        {
            _isCharacterPreview = true;
            SpawnIndicatorModel = InstantiateCharacterPreview();
            SpawnIndicatorParticle = InstantiateSpawnIndicatorParticle();
            // For a linkable unit card, a highlight goes on every living character in the player's
            // team that passes three checks. Its squad must not already have a link, and its level
            // stat must be marked LinkParent.
            if (CharacterManager.GetCharacterStats(_draggedCardCharacterType, _draggedCardSelectionButton._card.Level).CanBeLinked)
            {
                //Setar em todos que podem linkar um highlight (verde)
                Color32 canLinkColor = (Color32)Loader.instance.characterHighlightColorLink;

                for (int i = 0; i < Character.allInstances.Count; i++)
                {
                    Character current = Character.allInstances[i];
                    if (!current || current.team != Squad.playerInstance.team || !current.isAlive)
                    {
                        continue;
                    }
                    if (current.squad.HasSquadLinked)
                    {
                        continue;
                    }
                    if (current.CharacterLevelStat.LinkParent)
                        current.SetHighlight(canLinkColor);
                }
            }
        }

        // Command cards get their own model preview plus the same spawn particle used by unit
        // cards.
        if (_draggedCardCommandType != CommandManager.CommandTypes.NONE)
        {
            _isCommandPreview = true;
            SpawnIndicatorModel = InstantiateCommandPreview();
            SpawnIndicatorParticle = InstantiateSpawnIndicatorParticle();
        }

        // The range indicator is created for every dragged button, whatever its card type.
        RangeIndicator = RangeIndicatorDragObject.InstantiateRangeIndicator(_draggedCardSelectionButton, dragOffset, RangeIndicatorPrefab);

        if (dragOnSurfaces)
        {
            m_DraggingPlane = transform as RectTransform;
        }
        else
        {
            m_DraggingPlane = ((RectTransform)DragDropRoot.instance.transform);
        }

        // A card without a preview is itself reparented. If the plane is the card's own transform,
        // it goes under DragDropRoot instead, so it is never parented to itself.
        if (!_isCharacterPreview && !_isCommandPreview)
        {
            transform.SetParent(m_DraggingPlane == transform ? DragDropRoot.instance.transform : m_DraggingPlane, false);

            SetDraggedPosition(data);
        }
        else
        {
            SetPreviewDraggedPosition(data);
        }
    }

    /// <summary>
    /// Loads and spawns the unit preview, returning null when the asset is missing.
    /// </summary>
    private GameObject InstantiateCharacterPreview()
    {
        var path  = _previewCharactersResourcePath + CharacterPreviewPath();
        if (SpawnIndicatorModel != null)
        {
            Debug.LogError("Model exists");
        }
        var asset = Resources.Load<GameObject>(path);

        if (asset == null)
            return null;           

        var preview = Instantiate(asset);
        // Faces +90° yaw for the Blue team, and -90° for any other team or when no player squad
        // exists.
        preview.transform.rotation = Squad.playerInstance ? Squad.playerInstance.team == Team.Blue ? Quaternion.Euler(0, 90f, 0) : Quaternion.Euler(0, -90f, 0) : Quaternion.Euler(0, -90f, 0);

        return preview;
    }

    /// <summary>
    /// An empty preview name returns null without loading anything.
    /// </summary>
    private GameObject InstantiateCommandPreview()
    {
        var commandPreview = CommandPreviewPath();
        if (string.IsNullOrEmpty(commandPreview))
            return null;

        var path = _previewCommandsResourcePath + commandPreview;

        var asset = Resources.Load<GameObject>(path);

        if (asset == null)
            return null;

        var preview = Instantiate(asset);
        preview.transform.rotation = Squad.playerInstance ? Squad.playerInstance.team == Team.Blue ? Quaternion.Euler(0, 90f, 0) : Quaternion.Euler(0, -90f, 0) : Quaternion.Euler(0, -90f, 0);
        return preview;
    }

    /// <summary>
    /// Spawns the shared spawn-indicator particle, or returns null if its asset cannot be loaded.
    /// </summary>
    private GameObject InstantiateSpawnIndicatorParticle()
    {
        var path = "Particles/SpawnIndicator_Particle";
        var asset = Resources.Load<GameObject>(path);

        if (asset == null)
            return null;

        var preview = Instantiate(asset);

        return preview;
    }

    /// <summary>
    /// Maps the unit type to a preview asset name; for an unlisted type it logs an error and
    /// returns an empty string.
    /// </summary>
    private string CharacterPreviewPath()
    {
        switch (_draggedCardCharacterType)
        {
            case CharacterManager.SquadTypes.CARD_FIRETEAM: return "Rifleman_Preview";
            case CharacterManager.SquadTypes.CARD_SQUAD: return "Squad_Preview";
            case CharacterManager.SquadTypes.CARD_PLATOON: return "Platoon_Preview";
            case CharacterManager.SquadTypes.CARD_RPG: return "Bazooka_Preview";
            case CharacterManager.SquadTypes.CARD_GOLIATH: return "Goliath_Preview";
            case CharacterManager.SquadTypes.CARD_GRENADIER: return "Grenadier_Preview";
            case CharacterManager.SquadTypes.CARD_GUNNER_JEEP: return "Jeep_Preview";
            case CharacterManager.SquadTypes.CARD_MISSILE_TRUCK: return "MissileTruck_Preview";
            case CharacterManager.SquadTypes.CARD_K9: return "K9_Preview";
            case CharacterManager.SquadTypes.CARD_LIGHT_TANK: return "LightTank_Preview";
            case CharacterManager.SquadTypes.CARD_MEDIC: return "Medic_Preview";
            case CharacterManager.SquadTypes.CARD_SHOTGUNNER: return "Shotgunner_Preview";
            case CharacterManager.SquadTypes.CARD_SNIPER: return "Sniper_Preview";
            case CharacterManager.SquadTypes.CARD_RADAR: return "Barracks_Preview";
            case CharacterManager.SquadTypes.CARD_HOWITZER: return "Howitzer_Preview";
            case CharacterManager.SquadTypes.CARD_MOTORCYCLE: return "Motorcycle_Preview";
            case CharacterManager.SquadTypes.CARD_MEDIUM_TANK: return "MediumTank_Preview";
            case CharacterManager.SquadTypes.CARD_HEAVY_TANK: return "HeavyTank_Preview";
            case CharacterManager.SquadTypes.CARD_SABOTEUR: return "Saboteur_Preview";
            case CharacterManager.SquadTypes.CARD_HEAVY_GUNNER: return "Heavy_Gunner_Preview";
            case CharacterManager.SquadTypes.CARD_ATTURRET: return "ATTurret_Preview";
            case CharacterManager.SquadTypes.CARD_FLAMETHROWER: return "Flamethrower_Preview";
            case CharacterManager.SquadTypes.CARD_BIOGRENADIER: return "BioGrenadier_Preview";
            case CharacterManager.SquadTypes.CARD_BIOFLAMETHROWER: return "BioFlamethrower_Preview";
            default:
                Debug.LogError("Invalid squad type on drag started!");
                return string.Empty;
        }
    }

    /// <summary>
    /// Maps the command type to a preview asset name; an unlisted type returns an empty string
    /// without logging, and the caller checks for that.
    /// </summary>
    private string CommandPreviewPath()
    {
        switch (_draggedCardCommandType)
        {
            case CommandManager.CommandTypes.COMMAND_MINE: return "Mine_Preview";
            case CommandManager.CommandTypes.COMMAND_MACHINE_GUN_BUILDING: return "MachineGun_Preview";
            case CommandManager.CommandTypes.COMMAND_RADAR: return "Radar_Preview";
            case CommandManager.CommandTypes.COMMAND_BARRACKS: return "Barracks_Preview";
            case CommandManager.CommandTypes.COMMAND_KENNEL: return "Kennel_Preview";
            case CommandManager.CommandTypes.COMMAND_SUPERCANNON: return "SuperCannon_Preview";
            case CommandManager.CommandTypes.COMMAND_SUPPLYDEPOT: return "SupplyDepot_Preview";
            case CommandManager.CommandTypes.COMMAND_COLLEEN: return "COLLEEN_Preview";

            default:
                return string.Empty;

        }
    }

    /// <summary>
    /// When dragOnSurfaces is true and the pointer is over a UI rectangle, that rectangle becomes
    /// the plane. The model takes the plane point and rotation, while the particle and range
    /// indicator follow a separate ground hit.
    /// </summary>
    private void SetDraggedPosition(PointerEventData data)
    {
        if (data == null)
        {
            return;
        }
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;
        if (m_DraggingPlane == null)
            return;
        Vector3 globalMousePos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position + this.dragOffset, data.pressEventCamera, out globalMousePos))
        {
            if (SpawnIndicatorModel)
            {
                SpawnIndicatorModel.transform.position = globalMousePos;
                SpawnIndicatorModel.transform.rotation = m_DraggingPlane.rotation;
            }
        }

        // This ground trace is independent of the UI plane conversion above, so the two can
        // succeed or fail separately.
        Ray mapMarkerRay = Camera.main.ScreenPointToRay(data.position + this.dragOffset);
        RaycastHit mapMarkerRaycastHit = default(RaycastHit);
        if (ToolKit.TraceGround(mapMarkerRay, ref mapMarkerRaycastHit))
        {
            if ((bool)RangeIndicator)
            {
                RangeIndicator.transform.position = mapMarkerRaycastHit.point;
            }
            if (SpawnIndicatorParticle)
            {
                SpawnIndicatorParticle.transform.position = mapMarkerRaycastHit.point;
            }
        }
    }
    /// <summary>
    /// The model is raised above the ground hit; for example, a hit at (10, 0, 20) puts the model
    /// at (11, 5, 20). The particle and range indicator sit exactly on the hit point.
    /// </summary>
    private void SetPreviewDraggedPosition(PointerEventData data)
    {
        Ray mapMarkerRay = Camera.main.ScreenPointToRay(data.position + this.dragOffset);
        RaycastHit mapMarkerRaycastHit = default(RaycastHit);
        if (ToolKit.TraceGround(mapMarkerRay, ref mapMarkerRaycastHit))
        {
            if (SpawnIndicatorModel)
            {
                SpawnIndicatorModel.transform.position = mapMarkerRaycastHit.point + new Vector3(1, 5, 0);
            }

            if (SpawnIndicatorParticle)
            {
                SpawnIndicatorParticle.transform.position = mapMarkerRaycastHit.point;
            }
            if ((bool)RangeIndicator)
            {
                RangeIndicator.transform.position = mapMarkerRaycastHit.point;
            }
        }
        else
        {
            // With no ground hit, the ground point under the initial press (pressPosition) is used
            // as a fallback; if that misses too, the previews stay where they are.
            Ray pressRay = Camera.main.ScreenPointToRay(data.pressPosition);
            if (ToolKit.TraceGround(pressRay, ref mapMarkerRaycastHit))
            {
                if (SpawnIndicatorModel)
                {
                    SpawnIndicatorModel.transform.position = mapMarkerRaycastHit.point;
                }

                if (SpawnIndicatorParticle)
                {
                    SpawnIndicatorParticle.transform.position = mapMarkerRaycastHit.point;
                }
                if ((bool)RangeIndicator)
                {
                    RangeIndicator.transform.position = mapMarkerRaycastHit.point;
                }
            }
        }
    }

    /// <summary>
    /// Resets the shared static state and destroys the three preview objects.
    /// _draggedCardCommandType is not reset here, but StartDragging reassigns it before reading it.
    /// </summary>
    private void ClearDragData()
    {
        isDragging = false;
        _isCharacterPreview = false;
        _isCommandPreview = false;
        _draggedCardSelectionButton = null;
        _draggedCardCharacterType = CharacterManager.SquadTypes.NONE;

        if (SpawnIndicatorModel)
        {
            Destroy(SpawnIndicatorModel);
        }

        if (SpawnIndicatorParticle)
        {
            Destroy(SpawnIndicatorParticle);
        }

        if ((bool)RangeIndicator)
        {
            Destroy(RangeIndicator);
        }
    }
#endregion
}
