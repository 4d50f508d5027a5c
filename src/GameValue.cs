/*
 * A tunable number serialized as a normal set and an easy (accessibility) set, each holding either
 * one shared value or one value per player count from one to four. The implicit conversions to
 * float and int pick the entry for the current LoopManager mode and MultiplayerManager player
 * count.
 */
using OneLine;
using UnityEngine;

[System.Serializable]
public struct GameValue
{
	/// <summary>
	/// When set, only value and EZValue are read, and the per-player-count fields are ignored.
	/// </summary>
	[SerializeField, Highlight(.0f, 0, 1, 0.6f)] public bool independentFromNumberOfPlayers;

	//PRINCIPAL
	[SerializeField, Highlight(.0f, 0, 1, 0.6f), Separator, Space] public float value;

	[SerializeField, Highlight(.5f, 1, 0.5f, 0.6f)] public float _1P;
	[SerializeField, Highlight(.3f, 1, 0.3f, 0.6f)] public float _2P;
	[SerializeField, Highlight(.15f, 1, 0.15f, 0.6f)] public float _3P;
	[SerializeField, Highlight(.0f, 1, 0f, 0.6f)] public float _4P;

	//EZ
	[Space, Separator, SerializeField, Highlight(.0f, 0, 1, 0.6f)] public float EZValue;

	[SerializeField, Highlight(.5f, 1, 0.5f, 0.6f)] public float EZ1;
	[SerializeField, Highlight(.3f, 1, 0.3f, 0.6f)] public float EZ2;
	[SerializeField, Highlight(.15f, 1, 0.15f, 0.6f)] public float EZ3;
	[SerializeField, Highlight(.0f, 1, 0f, 0.6f)] public float EZ4;

	public static implicit operator float(GameValue value)
	{
		bool isEZ = Singleton<LoopManager>.Instance.accessibilityMode;

		if (value.independentFromNumberOfPlayers)
		{
			return isEZ ? value.EZValue : value.value;
		}
		else
		{
			switch (MultiplayerManager.instance.playerCount)
			{
				// A player count of 0 uses the one-player entry.
				case 0:
					return isEZ ? value.EZ1 : value._1P;
				case 1:
					return isEZ ? value.EZ1 : value._1P;
				case 2:
					return isEZ ? value.EZ2 : value._2P;
				case 3:
					return isEZ ? value.EZ3 : value._3P;
				case 4:
					return isEZ ? value.EZ4 : value._4P;

				default:
					return -1;
			}
		}
	}

	/// <summary>
	/// The cast truncates toward zero: 2.9 gives 2 and -1.5 gives -1.
	/// </summary>
	public static implicit operator int(GameValue value)
	{
		bool isEZ = Singleton<LoopManager>.Instance.accessibilityMode;

		if (value.independentFromNumberOfPlayers)
		{
			return (int)(isEZ ? value.EZValue : value.value);
		}
		else
		{
			switch (MultiplayerManager.instance.playerCount)
			{
				case 0:
					return (int)(isEZ ? value.EZ1 : value._1P);
				case 1:
					return (int)(isEZ ? value.EZ1 : value._1P);
				case 2:
					return (int)(isEZ ? value.EZ2 : value._2P);
				case 3:
					return (int)(isEZ ? value.EZ3 : value._3P);
				case 4:
					return (int)(isEZ ? value.EZ4 : value._4P);

				default:
					return (int)value._1P;
			}
		}
	}
}
