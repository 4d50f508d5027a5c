/*
 * Fills one achievement card on the rewards screen. It sets the title and description, an icon and
 * one award's sprite loaded from Resources, and the localized award text. Achievements with
 * several steps also get a progress label and bar. UpdateProgressionBar sets the label at once and
 * stores a target fill, and Update eases the bar toward that target every frame, so callers can
 * step the value many times and the bar follows smoothly. GetAwardSpriteName turns an award into
 * the name part of its interface icon path.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementUIItem : MonoBehaviour {
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public Image icon;

    public GameObject progressionGO;
    public TextMeshProUGUI progressionLabel;
    public Image progressionBar;

    public Image award;
    public GameObject lockedImage;
    public GameObject awardFrame;

    public TextMeshProUGUI awardTitle;
    public TextMeshProUGUI awardDescription;
    public Image awardFrameImage;

    public CanvasGroup canvasGroup;

    /// <summary>
    /// Kept so code that drives the card can read currValue, lastValue and achieved back from it.
    /// </summary>
    public Achievement achievement;

    /// <summary>
    /// awardIndex picks which entry of achievement.awards this card shows, so an achievement with
    /// two awards needs two cards; showCurr picks currValue or lastValue as the starting progress.
    /// </summary>
    public void Initialize(Achievement achievement, int awardIndex, bool showCurr = true) {
        lockedImage.SetActive(false);
        this.achievement = achievement;
        // canvasGroup is taken from this object here, so it is set only after Initialize; callers
        // fade it.
        canvasGroup = GetComponent<CanvasGroup>();

        title.text = achievement.title;
        description.text = achievement.description;

        icon.sprite = Resources.Load<Sprite>("Achievements/Achieved/Achievement-" + achievement.id);

        awardFrame.SetActive(false);
        var a = achievement.awards[awardIndex];
        award.sprite = Resources.Load<Sprite>("Interface/Icon-" + GetAwardSpriteName(a));
        // The frame shown once the award is earned reuses the same sprite.
        awardFrameImage.sprite = award.sprite;
        awardTitle.text = Localization.Instance.Get($"AwardType-{a}");
        awardDescription.text = Localization.Instance.Get($"AwardType-{a}-Description");

        // Achievements needing one step, or none, show no progress bar; callers check
        // progressionGO.activeSelf to tell the two kinds apart.
        if(achievement.maxValue <= 1) {
            progressionGO.SetActive(false);
        } else {
            // Starting the fill at zero makes Update animate the bar up to the first target
            // instead of jumping to it.
            progressionBar.fillAmount = 0;
            UpdateProgressionBar(showCurr?achievement.currValue:achievement.lastValue);
        }
    }

    float targetFillAmmount;
    /// <summary>
    /// Example: value 20 with maxValue 50 shows "20/50" and sets a target fill of 0.4.
    /// </summary>
    public void UpdateProgressionBar(int value) {
        progressionGO.SetActive(true);
        progressionLabel.text = $"{value}/{achievement.maxValue}";
        targetFillAmmount = (float)value/(float)achievement.maxValue;
    }

    void Update() {
        // Each frame closes Time.deltaTime * 3 of the remaining gap, about 5% at 60 frames per
        // second, so the bar approaches the target without overshooting.
        progressionBar.fillAmount = Mathf.Lerp(progressionBar.fillAmount, targetFillAmmount, Time.deltaTime * 3f);
    }

    /// <summary>
    /// Head rewards use sprite names that differ from their enum names; for example, HeadAlien
    /// loads Icon-Reward-BucketHead.
    /// </summary>
    string GetAwardSpriteName(AwardType a) {
        switch(a) {
            case AwardType.FurnitureBed: return "Furniture-Bed";

            case AwardType.FurnitureBed2: return "Furniture-Bed2";

            case AwardType.FurnitureBed3: return "Furniture-Bed3";

            case AwardType.FurnitureBookshelf: return "Furniture-Bookshelf";

            case AwardType.FurnitureDog: return "Furniture-Dog";

            case AwardType.FurnitureKitchenTable: return "Furniture-KitchenTable";

            case AwardType.FurnitureLamp: return "Furniture-Lamp";

            case AwardType.FurnitureMixer: return "Furniture-Mixer";

            case AwardType.FurniturePlant: return "Furniture-Plant";

            case AwardType.FurniturePlant2: return "Furniture-Plant2";

            case AwardType.FurniturePortraits: return "Furniture-Portraits";

            case AwardType.FurnitureRefrigerator: return "Furniture-Refrigerator";

            case AwardType.FurnitureRobotics: return "Furniture-Robotics";

            case AwardType.FurnitureRug2: return "Furniture-Rug2";

            case AwardType.FurnitureRug3: return "Furniture-Rug3";

            case AwardType.FurnitureSink: return "Furniture-Sink";

            case AwardType.FurnitureCouch2: return "Furniture-Couch2";

            case AwardType.FurnitureCouch3: return "Furniture-Couch3";

            case AwardType.FurnitureCouch4: return "Furniture-Couch4";

            case AwardType.FurnitureTV: return "Furniture-TV";

            case AwardType.HeadAlien: return "Reward-BucketHead";
            case AwardType.HeadFox: return "Reward-FoxHead";
            case AwardType.HeadShark: return "Reward-SharkHead";
            case AwardType.HeadSloth: return "Reward-SlothHead";
            case AwardType.HeadSlug: return "Reward-SlugHead"; 

            case AwardType.SizeLarge: return "Reward-BigShip";
            case AwardType.SizeMedium: return "Reward-MediumShip";
            case AwardType.SizeSmall: return "Reward-SmallShip";

            case AwardType.WeeklyChallenge: return "Reward-WeeklyChallenge";
            case AwardType.GoldenMacrowave: return "Reward-GoldenMacrowave";
            case AwardType.GoldenBike: return "Reward-GoldenBike";
            case AwardType.GoldenFridge: return "Reward-GoldenFridge";
            case AwardType.GoldenMixer: return "Reward-GoldenMixer";
            case AwardType.GoldenCleanerBot: return "Reward-GoldenCleanerBot";

            // Any award without a case here falls back to the Furniture-Couch icon.
            default: return "Furniture-Couch";
        }
    }
}
