/*
 * Maps each GameMode to its component type, its one-team flag and its localized name; only
 * GameMode.PH is handled, and any other value throws NotImplementedException.
 */
using System;

public static class GameModeExtensions
{
	public static Type GetComponentClass(this GameMode gm)
	{
		switch (gm)
		{
		case GameMode.PH:
			return typeof(GM_PropHunt);
		}

		throw new NotImplementedException();
	}

	public static bool isOneTeamMode(this GameMode gm)
	{
		switch (gm)
		{
		case GameMode.PH:
			return false;
		}

		throw new NotImplementedException();
	}

	public static string GetLocalizedName(this GameMode gm)
	{
		switch (gm)
		{
		case GameMode.PH:
			return GameTexts.PH;
		}

		throw new NotImplementedException();
	}
}
