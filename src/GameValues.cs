/*
 * Holds the game's tunable numbers and colors in one ScriptableObject asset, so balance is edited
 * in the Unity inspector rather than in code. Most members are public GameValue fields. Odin Title
 * attributes group them under headers, and OneLine attributes draw each one on a single row. The
 * static Instance field lets other code reach one asset without holding a reference to it. The two
 * egg methods at the end are the only logic here: each turns a base time and a variation field
 * into a random whole-number duration of at least one.
 */
using OneLine;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// CreateAssetMenu adds an entry to the editor's Create menu, so instances are made as asset files.
/// No menu name is given, so Unity builds the entry from the class name.
/// </summary>
[CreateAssetMenu]
public class GameValues : ScriptableObject
{
    // Singleton
    public static GameValues Instance;

    // Player's Values
    [OneLineWithHeader] [Title("PLAYER CHARACTER")] [Tooltip("Max Value of Hunger")] public GameValue HungerMax;
    /// <summary>
    /// Unity saves public fields in the asset by field name. Renaming any field here drops its
    /// saved value unless a FormerlySerializedAs attribute carries the old name.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Max Value of Fatigue")] public GameValue FatigueMax;
    [OneLineWithHeader] [Tooltip("Max Value of Dirt")] public GameValue DirtinessMax;
    /// <summary>
    /// How many couches count toward this bonus is left to the code that reads it; the asset only
    /// stores the per-station amount.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Extra Fatigue per resting workstation")] public GameValue FatigueBonusPerCouch;
    
    /// <summary>
    /// By their tooltips, each of these increments is applied once per tick of a timer below.
    /// Hunger and fatigue use StatsUpdateTimer and dirt uses DirtUpdateTimer, so the rate per
    /// second is increment divided by timer: 2 points every 5 seconds gives 0.4 per second.
    /// </summary>
    [OneLineWithHeader] [Tooltip("In each timer update, how many points to change attribute Hunger")] public GameValue HungerIncreasePerCheck;
    [OneLineWithHeader] [Tooltip("In each timer update, how many points to change attribute Fatigue")] public GameValue FatigueIncreasePerCheck;  
    [OneLineWithHeader] [Tooltip("In each timer update, how many points to change attribute Dirt")] public GameValue DirtinessIncreasePerCheck;
    
    /// <summary>
    /// Making a timer shorter speeds up attribute growth just as much as raising the increment, so
    /// tune the pair together.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Update timer for hunger and fatigue checks")] public GameValue StatsUpdateTimer;
    [OneLineWithHeader] [Tooltip("Update timer for dirt checks")] public GameValue DirtUpdateTimer;
    
    /// <summary>
    /// Hunger and fatigue have two stages each and dirtiness has three. The tooltips give each
    /// stage as a fraction of the matching Max field, so with HungerMax at 100 a HungerHigh of 0.6
    /// means 60 points.
    /// </summary>
    [OneLineWithHeader] 
    [Tooltip("STAGE 1: Hunger thresholds to slow the player down and show icon prompts (MinHunger-MaxHunger: 0-1).")]
    public GameValue HungerHigh;
    
    [OneLineWithHeader]
    [Tooltip("STAGE 2: Hunger thresholds to slow the player down and show icon prompts (MinHunger-MaxHunger: 0-1).")]
    public GameValue HungerCritical;
    
    /// <summary>
    /// No order is enforced between the two stages. Keeping the stage 2 value above the stage 1
    /// value is up to whoever edits the asset.
    /// </summary>
    [OneLineWithHeader] 
    [Tooltip("STAGE 1: Fatigue thresholds to slow the player down and show icon prompts (MinFatigue-MaxFatigue: 0-1).")]
    public GameValue FatigueHigh;
    
    [OneLineWithHeader]
    [Tooltip("STAGE 2: Fatigue thresholds to slow the player down and show icon prompts (MinFatigue-MaxFatigue: 0-1).")]
    public GameValue FatigueCritical;

    /// <summary>
    /// The three broom speeds go with the fatigue levels named in their tooltips: very tired, a
    /// little tired and rested.
    /// </summary>
    [OneLineWithHeader]
    [Tooltip("Broom speed when very tired.")]
    public GameValue BroomSpeedFatigueCritical;

    [OneLineWithHeader]
    [Tooltip("Broom speed while a little tired.")]
    public GameValue BroomSpeedFatigueHigh;

    [OneLineWithHeader]
    [Tooltip("Broom speed while rested")]
    public GameValue BroomSpeedFatigueLow;
    
    /// <summary>
    /// The three dirtiness stages use the same 0-1 scale as the thresholds above, measured against
    /// DirtinessMax.
    /// </summary>
    [OneLineWithHeader] 
    [Tooltip("STAGE 1: Dirtiness thresholds to show dirt effects (MinDirtiness-MaxDirtiness: 0-1).")]
    public GameValue DirtinessLow;
    
    [OneLineWithHeader]
    [Tooltip("STAGE 2: Dirtiness thresholds to show dirt effects (MinDirtiness-MaxDirtiness: 0-1).")]
    public GameValue DirtinessHigh;

    [OneLineWithHeader]
    [Tooltip("STAGE 3: Dirtiness thresholds to show dirt effects (MinDirtiness-MaxDirtiness: 0-1).")]
    public GameValue DirtinessCritical;

    /// <summary>
    /// These are ratios rather than speeds, so by the tooltip range 0.5 halves movement and 1
    /// leaves it unchanged. Each ratio belongs to one fatigue level: above high, above critical,
    /// and full.
    /// </summary>
    [OneLineWithHeader]
    [Tooltip("Speed ratio when fatigue gets above high threshold (0-1).")]
    public GameValue SpeedOnHighFatigue;

    [OneLineWithHeader]
    [Tooltip("Speed ratio when fatigue gets above critical threshold (0-1).")]
    public GameValue SpeedOnCriticalFatigue;

    [OneLineWithHeader]
    [Tooltip("Speed ratio when fatigue gets full (0-1).")]
    public GameValue SpeedOnFullFatigue;

    /// <summary>
    /// This value is a duration; what triggers the forced sleep is decided by the code that reads
    /// it.
    /// </summary>
    [OneLineWithHeader]
    [Tooltip("If the player drops on force sleep, what is the duration of the sleep.")]
    public GameValue ForceSleepDuration;

    /// <summary>
    /// By the tooltips, wave size starts at WaveSizeStart and grows by WaveSizeIncreaseAmount after
    /// each wave: a start of 3 and an increase of 2 give 3, 5, 7. The gap between waves starts at
    /// WaveTimeBetween and changes by WaveTimeBetweenIncrease each time, with WaveMinimumTime as
    /// its floor.
    /// </summary>
    [OneLineWithHeader] [Title("WAVES OF ENEMIES")] [Tooltip("Cooldown for first wave spawn")] public GameValue TimeForFirstWave;
    [OneLineWithHeader] [Tooltip("Number of aliens of the first wave (doors and ventilation shafts)")] public GameValue WaveSizeStart;
    [OneLineWithHeader] [Tooltip("After each wave, how many aliens should add to the wave. (doors and ventilation shafts)")] public GameValue WaveSizeIncreaseAmount;
    [OneLineWithHeader] [Tooltip("With more rooms, how many more aliens per wave?")] public GameValue WaveSizeIncreasePerRoom;
    [OneLineWithHeader] [Tooltip("Time between each wave. (doors and ventilation shafts)")] public GameValue WaveTimeBetween;
    [OneLineWithHeader] [Tooltip("After each wave, what time should variate. (positive to add time, negative to make waves closer)")] public GameValue WaveTimeBetweenIncrease;
    [OneLineWithHeader] [Tooltip("After many iterations, what is the minimum time between each wave")] public GameValue WaveMinimumTime;
    /// <summary>
    /// This value stretches the gap between waves after a player death, starvation or cocoon, on
    /// top of the regular per-wave change.
    /// </summary>
    [OneLineWithHeader] [Tooltip("If a player died/starved/coccoon should the increase time between waves in what amount")] public GameValue WaveTimeIncreaseIfPlayerDied;
    /// <summary>
    /// Shaft timing runs in sequence: a delay before the dirt timer starts, the time to become
    /// dirty, and then repeated spits at an interval with random variation.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Time that takes for a shaft to start becoming dirty.")] public GameValue ShaftTimeBeforeStartingTimer;
    [OneLineWithHeader] [Tooltip("Time that takes for a shaft to become dirty by its own.")] public GameValue TimeToShaftBecomeDirty;    
    [OneLineWithHeader] [Tooltip("Time that takes for a shaft to spit again if it's dirty.")] public GameValue ShaftSpitInterval;
    [OneLineWithHeader] [Tooltip("Variation time for the spit intervals")] public GameValue VariationTimeForShaftSpit;
    
    /// <summary>
    /// Room spawning caps aliens per room. The cap starts at InitialMaxAliensPerRoom and rises by
    /// IncreaseAliensPerMinute, with MaxAliensPerRoom as the ceiling per the tooltips.
    /// </summary>
    [OneLineWithHeader] [Title("SPAWN IN ROOMS")] [Tooltip("Initial number of aliens per room")] public GameValue InitialMaxAliensPerRoom;
    [OneLineWithHeader] [Tooltip("After each minute, how many aliens should the MaxPerRoom increase")] public GameValue IncreaseAliensPerMinute;
    [OneLineWithHeader] [Tooltip("Max total aliens in the spaceship will be rooms x MaxAliensPerRoom for all match")] public GameValue MaxAliensPerRoom;
    [OneLineWithHeader] [Tooltip("Cooldown for first spawn")] public GameValue FirstSpawnCooldown; // First egg cooldown
    [OneLineWithHeader] [Tooltip("Cooldown for egg spawn")] public GameValue SpawnCooldown; //  Egg cooldown
    /// <summary>
    /// SpawnCooldownVariation and EggSpawnTimerVariation are read by GetEggSpawnCooldown and
    /// GetEggSpawnTimer. Those methods apply each one as an offset in both directions, not only as
    /// added time.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Random time added to egg cooldown")] public GameValue SpawnCooldownVariation;    
    [OneLineWithHeader] [Tooltip("Timer for an egg to ecclode")] public GameValue EggSpawnTimer; // Time to ecclode
    [OneLineWithHeader] [Tooltip("Random time added to egg ecclode time")] public GameValue EggSpawnTimerVariation;
    
    /// <summary>
    /// Alien speed and distance fields are in whatever units the movement code uses. The asset does
    /// not convert them.
    /// </summary>
    [OneLineWithHeader] [Title("ALIEN COCKROACH")] [Tooltip("Time for alien to animate hiding.")] public GameValue HideAnimationTimer; 
    [OneLineWithHeader] [Tooltip("Alien patrol speed.")] public GameValue alienMoveSpeed;
    [OneLineWithHeader] [Tooltip("Alien flying speed.")] public GameValue alienFlyingSpeed;
    [OneLineWithHeader] [Tooltip("Alien flee speed.")] public GameValue alienFleeSpeed;
    /// <summary>
    /// Flee distance and angle variation shape where a fleeing alien heads. Patrol distance and
    /// wait time shape its idle loop.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Alien flee distance.")] public GameValue FleeDistance;
    [OneLineWithHeader] [Tooltip("Alien flee angle variation.")] public GameValue FleeAngleVariation;
    [OneLineWithHeader] [Tooltip("Alien patrol distance.")] public GameValue PatrolDistance;
    [OneLineWithHeader] [Tooltip("Time the alien waits after each patrol.")] public GameValue PatrolWaitTimer;
    [OneLineWithHeader] [Tooltip("Time the alien statys stunned.")] public GameValue StunTimer;

    /// <summary>
    /// These four fields have no tooltip. The Default pair and the Workstation pair hold separate
    /// construction and deconstruction times.
    /// </summary>
    [OneLineWithHeader] [Title("WORKSTATIONS")] public GameValue DefaultConstructionTime;
    [OneLineWithHeader] public GameValue DefaultDeconstructionTime;
    [OneLineWithHeader] public GameValue WorkstationConstructionTime;
    [OneLineWithHeader] public GameValue WorkstationDeconstructionTime;
    
    [OneLineWithHeader] [Tooltip("Time in which the workstations remain clean and are not a targer after being washed. CAREFUL NOT TO BE GREATER THAN THE INACTIVE TIME")] public GameValue WorkstationKeepCleanTime;
    /// <summary>
    /// The door closing time is chosen by player count: one player uses the singleplayer value, two
    /// or more use the multiplayer value.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Time before manual door closes. (Player count 1)")] public GameValue DoorClosingTimeSingleplayer;
    [OneLineWithHeader] [Tooltip("Time before manual door closes. (Player count 2 or more)")] public GameValue DoorClosingTimeMultiplayer;
    /// <summary>
    /// Hold-to-open and hold-to-close times are separate, so a door can open and close at different
    /// speeds.
    /// </summary>
    [OneLineWithHeader] [Tooltip("How much time the door needs to be held to be completely open")] public GameValue DoorHoldTimeToOpen;
    [OneLineWithHeader] [Tooltip("How much time the door needs to be held to be completely close")] public GameValue DoorHoldTimeToClose;
    [OneLineWithHeader] [Tooltip("How much time the door will be shaking before close")] public GameValue DoorClosePreviewDuration;
    /// <summary>
    /// The couch and bed reduce fatigue at three rates. The tooltips do not say which situation
    /// selects each rate.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Couch and Bed - Fatigue Low reduction per time.")] public GameValue LowFatigueReduction;
    [OneLineWithHeader] [Tooltip("Couch and Bed - Fatigue Medium reduction per time.")] public GameValue MediumFatigueReduction;
    [OneLineWithHeader] [Tooltip("Couch and Bed - Fatigue High reduction per time.")] public GameValue HighFatigueReduction;
    /// <summary>
    /// The cleaner works on a timer like the player stats: CleanerDirtynessReduction is removed
    /// once per CleanerRecoveryTimer tick.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Cleaner - Update timer for dirtyness reduction.")] public GameValue CleanerRecoveryTimer;
    [OneLineWithHeader] [Tooltip("Cleaner - Dirtyness reduction per time.")] public GameValue CleanerDirtynessReduction;      
    /// <summary>
    /// MixerFruitsNeeded and RefrigeratorCapacity are counts, unlike the time values around them.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Mixer - Fruits needed to create battery.")] public GameValue MixerFruitsNeeded;
    [OneLineWithHeader] [Tooltip("Horta - Procesing time.")] public GameValue HortaProcessTime;
    [OneLineWithHeader] [Tooltip("Max objects stored in Refrigerator.")] public GameValue RefrigeratorCapacity;
    [OneLineWithHeader] [Tooltip("How much time to wait after being clean of being dirty to be occupied again")] public GameValue occupationTimer;
    /// <summary>
    /// The bike gives credits, fatigue and hunger once per BikeTickRate. A rate of 2 with 5 credits
    /// per tick yields 2.5 credits per second.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Bike - Credits gain per tick")] public GameValue BikeCreditsTick;
    [OneLineWithHeader] [Tooltip("Bike - Fatigue gain per tick")] public GameValue BikeFatigueTick;
    [OneLineWithHeader] [Tooltip("Bike - Hunger gain per tick")] public GameValue BikeHungerTick;    
    [OneLineWithHeader] [Tooltip("Bike - Time per tick")] public GameValue BikeTickRate;    

    /// <summary>
    /// Most passives are multipliers. 2 doubles a rate, and the lamp value is signed, so -0.5 takes
    /// half off alien speed per its tooltip.
    /// </summary>
    [OneLineWithHeader] [Title("PASSIVES")] [Tooltip("Nightstand Multiplier when recovering fatigue in couch or bed (ex 2 is 2 times faster)")] public GameValue nightstandRecoverMultiplier;
    [OneLineWithHeader] [Tooltip("How much the plant recovers in fatigue for players that are in the room")] public GameValue plantRecoversFatiguePerSecond;
    [OneLineWithHeader] [Tooltip("Multiplier to effiency to appliances when a bookshelf is in the room (ex: 2 is 2 times faster")] public GameValue bookshelfEffiencyMultiplier;
    /// <summary>
    /// TVDiscount is a fraction off the price: 0.5 turns a cost of 100 into 50. The discount lasts
    /// TVDiscountDuration seconds.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Discount in the item (ex: 0.5 is 50% off")] public GameValue TVDiscount;
    [OneLineWithHeader] [Tooltip("Duration for each discount (ex: 60 is 1 min")] public GameValue TVDiscountDuration;
    [OneLineWithHeader] [Tooltip("Multiplier to lamp reduce alien speed (ex: -0.5 reduce speed by 50%")] public GameValue LampReduceAlienSpeedMultiplier;
    [OneLineWithHeader] [Tooltip("Portrait buff when player is eating food (ex: 0.5 increases by 50%")] public GameValue portraitBuffToPlayer;
    [OneLineWithHeader] [Tooltip("Amount recovered in Hunger to the Other players in room (ex: 0.5 recovers 50% of the food")] public GameValue portraitRecoveryToOtherPlayers;

    /// <summary>
    /// The three food recoveries and FruitEatTime have no tooltips. The recoveries are hunger
    /// amounts, set against HungerMax.
    /// </summary>
    [OneLineWithHeader] [Title("GRAB OBJECTS")] public GameValue FruitHungerRecovery; 
    [OneLineWithHeader] public GameValue SaladHungerRecovery; 
    [OneLineWithHeader] public GameValue ChickenHungerRecovery; 
    [OneLineWithHeader] public GameValue FruitEatTime; 
    /// <summary>
    /// The mop, spray and bucket each add fatigue per use. The spray also sets two quarantine
    /// times, one for constructables and one for players.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Fatigue increase per Mop use.")] public GameValue MopFatigueCost;
    [OneLineWithHeader] [Tooltip("Fatigue increase per Spray use.")] public GameValue SprayFatigueCost;
    [OneLineWithHeader] [Tooltip("Time that constructables stay in quarantine.")] public GameValue SprayConstructablesQuarantineTime;
    [OneLineWithHeader] [Tooltip("Time that players stay in quarantine.")] public GameValue SprayPlayersQuarantineTime;
    [OneLineWithHeader] [Tooltip("Fatigue increase per Bucket use.")] public GameValue BucketFatigueCost;
    [OneLineWithHeader] [Tooltip("Time it takes for an object to be marked as Lost In Space.")] public GameValue LostInSpaceTime; 

    /// <summary>
    /// RoomDeactivateTime applies only while fog is active and the battery core is off, per its
    /// tooltip.
    /// </summary>
    [OneLineWithHeader] [Title("GAMEPLAY")] [Tooltip("Time to deactivate room if the fog is active and the battery core is off")] public GameValue RoomDeactivateTime;
    [OneLineWithHeader] [Tooltip("Time to spawn dirt if the room is inactive")] public GameValue TimeToSpawnDirtInactiveRoom;
    /// <summary>
    /// DirtThreshold is a count of dirty cells, not a 0-1 fraction like the dirtiness stages.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Number of dirty cells needed to consider a room as dirty")] public GameValue DirtThreshold;
    [OneLineWithHeader] [Title("SHOP")] [Tooltip("How many credits the match starts with. (X: 1 player, Y: 2 players...)")] public GameValue InitialCredits;
    /// <summary>
    /// Recycling refunds this percentage of an item's credits. Whether it is stored as 0-1 or 0-100
    /// is not fixed here.
    /// </summary>
    [OneLineWithHeader] [Tooltip("What percentage of the credits are earned back when recycling an item")] public GameValue CreditsPercentPerSale;
    /// <summary>
    /// Trash bags drop every cellsToTrashBags cleaned cells. trashDecreaseFactor raises that count
    /// after each bag, so bags become rarer over time.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Cells cleaned for each bag of trash to drop")] public GameValue cellsToTrashBags;
    [OneLineWithHeader] [Tooltip("For each trash generated, increase this amount to CellsToTrashBags value")] public GameValue trashDecreaseFactor;

    /// <summary>
    /// A full roomba runs for roombaMaxEnergy divided by roombaEnergySpentPerSecond seconds: 100
    /// energy at 2 per second lasts 50 seconds.
    /// </summary>
    [OneLineWithHeader] [Title("ROOMBA")] [Tooltip("Roomba energy spent per second")] public GameValue roombaEnergySpentPerSecond;
    [OneLineWithHeader] [Tooltip("Roomba Max Energy")] public GameValue roombaMaxEnergy;    
    [OneLineWithHeader] [Tooltip("Roomba recover energy per second")] public GameValue roombaRechargePerSecond;    
    
    /// <summary>
    /// Pet energy works like the roomba's. There are also separate recovery rates for eating and
    /// drinking, and a minimum energy a pet needs before acting.
    /// </summary>
    [OneLineWithHeader] [Title("Pets")] [Tooltip("Pet energy spent per second")] public GameValue petEnergySpentPerSecond;    
    [OneLineWithHeader] [Tooltip("Pet min energy per action")] public GameValue petMinEnergyForAction;    
    [OneLineWithHeader] [Tooltip("Pet Max Energy")] public GameValue petMaxEnergy;    
    [OneLineWithHeader] [Tooltip("Pet recover energy per second")] public GameValue petRecoverPerSecond;
    [OneLineWithHeader] [Tooltip("Pet recover energy per second while eating")] public GameValue petFoodRecoverPerSecond;
    [OneLineWithHeader] [Tooltip("Pet recover energy per second while drinking")] public GameValue petDrinkRecoverPerSecond;
    [OneLineWithHeader] [Tooltip("Dog recover energy per second while eating")] public GameValue dogActionDelay;
    [OneLineWithHeader] [Tooltip("Dog energy spent per second while barking")] public GameValue dogEnergySpentWhileBarking;
    /// <summary>
    /// The dog's minimum and maximum distances give a band around the player. Keeping the minimum
    /// below the maximum is up to the asset editor.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Dog minimum distance from player")] public GameValue dogMinDistanceFromPlayer;
    [OneLineWithHeader] [Tooltip("Dog maximum distance from player")] public GameValue dogMaxDistanceFromPlayer;
    [OneLineWithHeader] [Tooltip("Dog run speed")] public GameValue dogRunSpeed;
    [OneLineWithHeader] [Tooltip("Dog walk speed")] public GameValue dogWalkSpeed;


    /// <summary>
    /// This cooldown starts after each ownership transfer of an item between players.
    /// </summary>
    [OneLineWithHeader] [Title("Network")] [Tooltip("Timer before an item can be transfered again to another player after being transfered")] public GameValue transferOwnershipCooldown;
    
    /// <summary>
    /// fixedTension sets a base chance for eggs. The fields after it are amounts for specific
    /// events. Nothing here enforces a sign, so the tooltips' increase and decrease labels only
    /// describe intent.
    /// </summary>
    [OneLineWithHeader] [Title("Tension")] [Tooltip("Fixed chance for eggs to spawn")] public GameValue fixedTension;
    [OneLineWithHeader] [Tooltip("Initial tension on first event (first door cleaned)")] public GameValue initialTension;
    [OneLineWithHeader] [Tooltip("Tension increase when the player gets dirty")] public GameValue playerGetsDirtyTension;
    [OneLineWithHeader] [Tooltip("Tension decrease when player is cleaned")] public GameValue playerIsCleanedTension;    
    [OneLineWithHeader] [Tooltip("Tension increase when player hunger increase in stage")] public GameValue playerHungerIncreaseTension;
    [OneLineWithHeader] [Tooltip("Tension decrease when player hunger decrease in stage")] public GameValue playerHungerDecreaseTension;    
    [OneLineWithHeader] [Tooltip("Tension increase when player fatigue increase in stage")] public GameValue playerFatigueIncreaseTension;
    [OneLineWithHeader] [Tooltip("Tension decrease when player finishes resting")] public GameValue playerRestsTension;
    [OneLineWithHeader] [Tooltip("Tension increase when player falls by hunger or dirt")] public GameValue playerFallsHungerDirtTension;    
    [OneLineWithHeader] [Tooltip("Tension decrease when player gets up from hunger or dirt")] public GameValue playerGetsUpHungerDirtTension;    
    [OneLineWithHeader] [Tooltip("Tension increase when player falls from fatigue")] public GameValue playerFallsFatigueTension;
    /// <summary>
    /// Room, battery and power core events come in matching pairs, such as deactivated and
    /// activated, so one setting can be balanced against its counterpart.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Tension decrease when a room is cleaned")] public GameValue roomIsCleanedTension;
    [OneLineWithHeader] [Tooltip("Tension increase when a room has a battery")] public GameValue roomHasBatteryTension;
    [OneLineWithHeader] [Tooltip("Tension decrease when a room loses a battery")] public GameValue roomLosesBatteryTension;
    [OneLineWithHeader] [Tooltip("Tension increase when a power core gets dirty")] public GameValue powerCoreGetsDirtyTension;
    [OneLineWithHeader] [Tooltip("Tension increase when a room is deactivated")] public GameValue roomIsDeactivatedTension;
    [OneLineWithHeader] [Tooltip("Tension decrease when a room is activated")] public GameValue roomIsActivatedTension;
    [OneLineWithHeader] [Tooltip("Tension increase when a shaft spreads dirt")] public GameValue shaftSpreadsDirtTension;
    [OneLineWithHeader] [Tooltip("Tension decrease when a shaft is cleaned")] public GameValue shaftIsCleanedTension;
    /// <summary>
    /// Alien, recycler and egg events close the tension list.
    /// </summary>
    [OneLineWithHeader] [Tooltip("Tension increase when a wave arrives")] public GameValue waveArrivesTension;
    [OneLineWithHeader] [Tooltip("Tension decrease when an alien is eliminated")] public GameValue alienEliminatedTension;
    [OneLineWithHeader] [Tooltip("Tension increase when the recycler gets dirty")] public GameValue recyclerGetsDirtyTension;
    [OneLineWithHeader] [Tooltip("Tension decrease when the recycler is cleaned")] public GameValue recyclerIsCleanedTension;
    [OneLineWithHeader] [Tooltip("Tension increase when an egg explodes")] public GameValue eggExplodesTension;

    // Colors
    [Title("DESIGN")]
    [Tooltip("Workstation Highlight color")]
    public Color highlightColorWorkstation;
    /// <summary>
    /// These highlight colors are plain UnityEngine.Color values, set in the inspector with their
    /// alpha.
    /// </summary>
    [Tooltip("Grabobjects Highlight color")]
    public Color highlightColorGrabobject;
    [Tooltip("Construction Highlight color")]
    public Color highlightColorConstruction;
    [Tooltip("Not-Construction Highlight color")]
    public Color highlightColorCannotConstruct;

    /// <summary>
    /// The light strip has separate off and on colors, edited as normal fields.
    /// </summary>
    [Tooltip("Light strip when is shut down")]
    public Color lightStripOffColor;
    /// <summary>
    /// HideInInspector only hides this field from the inspector. Because it is public, Unity still
    /// saves it in the asset, and it is the one member here meant for runtime state.
    /// </summary>
    [HideInInspector] public Color lightStripOffCurrentColor;
    [Tooltip("Light strip when is turned on")]
    public Color lightStripOnColor;
    
    /// <summary>
    /// Returns a whole number as a float, because Mathf.Max on ints yields an int. The result is
    /// never below one.
    /// </summary>
    public float GetEggSpawnCooldown() // Returns the cooldown for the appearance of eggs
    {
        // Unity's int Random.Range excludes its upper bound. With SpawnCooldown 10 and variation
        // 3, Range(-3, 3) gives -3 to 2, so the result is 7 to 12. With a base of 2 and variation
        // 5, sums of -3 to 6 are clamped to 1 to 6. A variation of 0 gives the base exactly.
        return Mathf.Max(1, (int)SpawnCooldown + Random.Range(-(int)SpawnCooldownVariation, (int)SpawnCooldownVariation));
    }
    
    /// <summary>
    /// Works like GetEggSpawnCooldown, but uses the egg timer fields.
    /// </summary>
    public float GetEggSpawnTimer() // Returns the time it takes for an egg to ecclode after being dropped on the floor.
    {
        // The same upper-bound rule applies: a timer of 8 with variation 2 yields 6 to 9, never
        // 10.
        return Mathf.Max(1, (int)EggSpawnTimer + Random.Range(-(int)EggSpawnTimerVariation, (int)EggSpawnTimerVariation));
    }
}
