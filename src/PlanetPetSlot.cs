/*
 * Shows one pet slot on the planet view, with a pet Spine animation that scales in and out and an
 * arrow that points outward when the slot is empty. Awake caches the parts and builds the scale
 * tween, mirrored on x for left slots. Start sends clicks to SceneMain and passes drags to the
 * planet scroll, so dragging a slot scrolls the planet. SetPetSlotTo reloads the skeleton only
 * when the pet id changes.
 */
using UnityEngine;
using System.Linq;

public class PlanetPetSlot : MonoBehaviour
{
    public bool isLeft;

    protected Spine.Unity.SkeletonAnimation petSpine;
    protected BoxCollider petSpineButtonCollider;
    protected TweenScale newPetTween;
    protected GameObject petSlotArrowPrefab;
    protected Transform emptyArrow;
    /// <summary>
    /// The pet id shown, or -1 when the slot is empty.
    /// </summary>
    protected int currentPetSlotData = -1;

    public void Awake()
    {
        this.petSpine = this.transform.FindChild("팻").GetComponent<Spine.Unity.SkeletonAnimation>();
        this.petSpineButtonCollider = this.GetComponent<BoxCollider>();
        this.newPetTween = this.petSpine.GetComponent<TweenScale>();
        this.newPetTween.from = Vector3.zero;
        // The pet grows from nothing to 0.6 scale; left slots use -0.6 on x to face the other way.
        this.newPetTween.to = Vector3.one * 0.6f;
        if (this.isLeft)
        {
            this.newPetTween.to.x *= -1f;
        }
        this.petSlotArrowPrefab = Resources.Load<GameObject>("Prefabs/Lobby/PetEmptyArrow");
    }

    void Start()
    {
        UIEventTrigger uie = this.GetComponent<UIEventTrigger>();
        uie.onClick.Add(new EventDelegate(this, "OnPetSlotClicked"));
        uie.onDragStart.Add(new EventDelegate(Singleton<SceneMain>.I.m_Scroll_Planet, "OnDragStart"));
        uie.onDragEnd.Add(new EventDelegate(Singleton<SceneMain>.I.m_Scroll_Planet, "OnDragEnd"));
    }

    public void SetSlotEmpty(bool playTween)
    {
        this.currentPetSlotData = -1;
        if (playTween)
        {
            this.newPetTween.PlayReverse();
        }
        this.petSpineButtonCollider.enabled = false;
        if (this.emptyArrow != null)
        {
            this.emptyArrow.gameObject.SetActive(false);
        }
    }

    public void SetPetSlotTo(int petId)
    {
        // The skeleton is reloaded and the grow tween played only on a change, so setting the same
        // pet again leaves it as it is. The id must be present in m_Pet_Res.
        if (this.currentPetSlotData != petId)
        {
            this.petSpine.skeletonDataAsset = Resources.Load<Spine.Unity.SkeletonDataAsset>("SpineSkeleton/Pet/" + Global_Manager.m_Pet_Res.Find(item => item.id == petId).FullSpineResName);

            this.petSpine.Initialize(true);
            Global_Manager.PlayIdleAnimation(this.petSpine);
            this.newPetTween.PlayForward();
        }

        // This runs after the comparison because SetSlotEmpty resets the id to -1; it also hides
        // the arrow.
        this.SetSlotEmpty(false);
        this.currentPetSlotData = petId;
        this.petSpineButtonCollider.enabled = true;
        this.petSpine.gameObject.SetActive(true);
    }

    public void ShowSlotEmptyArrow()
    {
        this.SetSlotEmpty(true);
        if (this.emptyArrow == null)
        {
            // An existing child of that name is reused before a new arrow is created from the
            // prefab.
            this.emptyArrow = this.transform.FindChild("화살표");
            if (this.emptyArrow == null)
            {
                emptyArrow = NGUITools.AddChild(this.gameObject, petSlotArrowPrefab).transform;
                this.emptyArrow.name = "화살표";
                // The slot's direction from its parent origin in degrees, minus its own z
                // rotation. For a slot at (0, 200) with no rotation, the angle is 90, so the arrow
                // moves along +y from 80 to 100 and is rotated 0 degrees.
                float angle = Mathf.Atan2(this.transform.localPosition.y, this.transform.localPosition.x) * Mathf.Rad2Deg - this.transform.localRotation.eulerAngles.z;
                Quaternion distanceRot = Quaternion.Euler(0f, 0f, angle);
                Quaternion arrowRot = Quaternion.Euler(0f, 0f, angle - 90f);
                this.emptyArrow.GetComponent<TweenPosition>().from = distanceRot * (Vector3.right * 80f);
                this.emptyArrow.GetComponent<TweenPosition>().to = distanceRot * (Vector3.right * 100f);
                this.emptyArrow.localPosition = this.emptyArrow.GetComponent<TweenPosition>().from;
                this.emptyArrow.localRotation = arrowRot;

                EventDelegate.Add(this.emptyArrow.GetComponent<UIButton>().onClick, delegate
                {
                    this.OnPetSlotClicked();
                });
            }
        }
        this.emptyArrow.gameObject.SetActive(true);
    }

    public void OnPetSlotClicked()
    {
        // The slot's object name must parse as an integer, which is passed as the slot number.
        Singleton<SceneMain>.I.OnPetSelectClicked(int.Parse(this.gameObject.name));
    }

    public void SetPetSpineAlpha(float alphaValue)
    {
        if (petSpine != null && petSpine.skeleton != null)
        {
            petSpine.skeleton.a = alphaValue;
        }
        if (emptyArrow != null)
        {
            emptyArrow.GetComponent<UISprite>().alpha = alphaValue;
        }
    }
}
