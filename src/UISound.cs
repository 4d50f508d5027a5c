/*
 * Names each interface sound cue, from clicks and transitions to shop, game-start and reward
 * sounds; values follow declaration order.
 */
using UnityEngine;

public enum UISound{
    StandardClick,
	TransitionForward,
	TransitionReverse,
	Select,
	Navigation,
	InfoOpen,
	InfoClose,
    ShopOpen,
    ShopClose,
    Join,
    GameStart,
    GameEnd,
    PlaceItem,
    Done,
    Cancel,
    CarrouselScroll,
    HoverOver,
    Countdown,
    Return,
    HeadScroll,
    RewardSwipe,
    RewardStart,
}
