/*
 * Turns inventory item names and match-three goal types into sprites loaded through AssetManager.
 * Item names go through an InventoryItemType key that picks a fixed sprite name, which is loaded
 * from the "commondialogs" bundle. Goal sprites come from the "match3" bundle, with names built
 * from the goal type and goalName. Both methods are static and share no state.
 */
using Quavinix;
using Quavinix.MatchThreeGame;

using UnityEngine;


// ******************************************************************************
// * CommonDialogUtils -
// ******************************************************************************
public class CommonDialogUtils
{
	// ******************************************************************************
	// * GetInventoryItemSprite
	// ******************************************************************************
	public static Sprite GetInventoryItemSprite( string itemName )
	{
		// The string is turned into an enum key first, so the switch below compares enum values
		// rather than raw names.
		InventoryDataModel.InventoryItemType key = InventoryDataModel.KeyFromString( itemName );


		// An empty name means no sprite; any key not listed in the switch leaves it empty.
		string spriteName = string.Empty;

		switch( key )
		{
			case InventoryDataModel.InventoryItemType.Coins:
				spriteName = "Icon_Coin";
				break;

			case InventoryDataModel.InventoryItemType.Lives:
				spriteName = "Icon_Heart";
				break;

			case InventoryDataModel.InventoryItemType.Radial_Boost:
				spriteName = "Icon_Radials";
				break;

			case InventoryDataModel.InventoryItemType.Linear_Boost:
				spriteName = "Icon_Linears";
				break;

			case InventoryDataModel.InventoryItemType.Rainbow_Boost:
				spriteName = "Icon_Rainbow";
				break;

			case InventoryDataModel.InventoryItemType.Slingshot_Boost:
				spriteName = "Icon_Slingshot";
				break;

			case InventoryDataModel.InventoryItemType.Shuffle_Boost:
				spriteName = "Icon_Shuffle";
				break;
		}

		// Only a key that matched a case reaches the asset load; any other key returns null
		// without touching the bundle.
		if( spriteName != string.Empty )
		{
			Sprite sprite = AssetManager.LoadAsset<Sprite>( "commondialogs", spriteName );
			return sprite;
		}
		else
		{
			return null;
		}
	}

	// ******************************************************************************
	// * GetMatch3GoalSprite
	// ******************************************************************************
	public static Sprite GetMatch3GoalSprite( Match3.GoalType goalType, string goalName )
	{
		// Stays null for any goal type not listed below, which the method then returns.
		Sprite sprite = null;

		switch(goalType)
		{
		case Match3.GoalType.CollectGems:
		case Match3.GoalType.DropGems:
		case Match3.GoalType.DestroyGems:
			// All three gem goal types use the same sprite; for example, a goalName of "Red" loads
			// "GemRed".
			sprite = AssetManager.LoadAsset<Sprite>("match3", "Gem" + goalName);
			break;
		case Match3.GoalType.CollectRelics:
			sprite = AssetManager.LoadAsset<Sprite>("match3", "Relic" + goalName);
			break;
		case Match3.GoalType.Carpet:
			// Carpet goals ignore goalName and always use one fixed icon.
			sprite = AssetManager.LoadAsset<Sprite>("match3", "DefaultCarpetIcon");
			break;
		}

		return sprite;
	}
}
