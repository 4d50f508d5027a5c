using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs that run from the main menu scene.</summary>
    public class MenuJobTests : Harness
    {
        [Fact]
        public void AchievementsAndAwardsSaved()
        {
            Load(Host.Scenes.MainMenu);
            var manager = AchievementsManager.Instance;

            manager.ReportAchievement("CompleteTutorial");
            manager.ReportAchievement("CompleteTutorial");
            manager.AddValueAchievement("PlayFewMatches", 10);
            manager.SaveJsonFile();

            var tutorial = manager.achievements.Find(a => a.id == "CompleteTutorial");
            var few = manager.achievements.Find(a => a.id == "PlayFewMatches");
            Assert.Equal(1, tutorial.currValue);
            Assert.Equal(3, few.currValue);
            Assert.True(few.achieved);
            Assert.Contains(AwardType.HeadFox, manager.awards);
            Assert.True(File.Exists(Path.Combine(DataPath, "progression-data.oos")));

            // A new session derives the awards from the saved file.
            EngineLoop.Reset();
            Application.SetPersistentDataPath(DataPath);
            Load(Host.Scenes.MainMenu);
            Assert.Contains(AwardType.SizeSmall, AchievementsManager.Instance.awards);
            Assert.Contains(AwardType.HeadFox, AchievementsManager.Instance.awards);
        }

        [Fact]
        public void LockedAchievementStopsShortOfItsMaximum()
        {
            Load(Host.Scenes.MainMenu);
            var manager = AchievementsManager.Instance;

            manager.AddValueAchievement("WinMediumShip", 1);

            var medium = manager.achievements.Find(a => a.id == "WinMediumShip");
            Assert.False(medium.unlocked);
            Assert.False(medium.achieved);
            Assert.Equal(0, medium.currValue);
            Assert.DoesNotContain(AwardType.SizeLarge, manager.awards);
            manager.AddValueAchievement("NoSuchAchievement", 1);
        }
    }
}
