/// <summary>
/// Award identifiers grouped by ship size, weekly challenge, character heads, furniture and golden
/// items, with None as the zero value. Values are implicit, so inserting a member renumbers every
/// later one.
/// </summary>
public enum AwardType
{
    None,

    // Ship Size
    SizeSmall, SizeMedium, SizeLarge,

    // Weekly Challenges
    WeeklyChallenge,

    // Characters
    HeadFox, HeadShark, HeadSlug, HeadSloth,
    HeadAlien,

    // Furniture
    FurnitureBed, FurnitureSink, FurnitureDog, FurnitureRefrigerator, FurnitureMixer,
    FurnitureKitchenTable, FurnitureRobotics, FurniturePortraits, FurniturePlant, FurnitureTV,
    FurnitureLamp, FurnitureBookshelf, FurnitureCouch2, FurnitureCouch3, FurnitureCouch4,
    FurnitureBed2, FurnitureBed3, FurniturePlant2, FurnitureRug2, FurnitureRug3,

    // Golden
    GoldenMacrowave, GoldenBike, GoldenFridge, GoldenMixer, GoldenCleanerBot
}
