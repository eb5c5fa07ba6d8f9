/*
 * String constants for tag names, so code refers to a tag without retyping its text; each value
 * equals its field name.
 */
namespace UnityConstants
{
    public static class Tags
    {
		/// <summary>
		/// The values are literal text, and == string comparison is case-sensitive, so spelling and
		/// casing must match exactly.
		/// </summary>
		public const string Untagged = "Untagged";
		public const string Respawn = "Respawn";
		public const string Finish = "Finish";
		public const string EditorOnly = "EditorOnly";
		public const string MainCamera = "MainCamera";
		public const string Player = "Player";
		public const string GameController = "GameController";
		public const string AI = "AI";
		public const string GameManager = "GameManager";
		public const string WeaponManager = "WeaponManager";
		public const string Projectile = "Projectile";
		public const string WeaponCam = "WeaponCam";
		public const string BodyPart = "BodyPart";
		public const string Enemy = "Enemy";
		public const string Flag = "Flag";
		public const string Remote = "Remote";
		public const string ItemManager = "ItemManager";
		/// <summary>
		/// Ladder_Top, Ladder and Ladder_Bottom are three separate strings; matching one never
		/// matches the others.
		/// </summary>
		public const string Ladder_Top = "Ladder_Top";
		public const string Ladder = "Ladder";
		public const string Concrete = "Concrete";
		public const string Metal = "Metal";
		public const string Ladder_Bottom = "Ladder_Bottom";
		public const string Dirt = "Dirt";
		public const string Water = "Water";
	}
}
