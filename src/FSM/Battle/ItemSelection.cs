/*
 * Battle state for picking an item: the battle UI animation plays in on enable and out on disable,
 * and an item use sends USE_ITEM.
 */
using Fenratro.UI;
using Fenratro.Data;

namespace Fenratro.FSM.Battle
{
	public class ItemSelection : BattleStateMachine.BattleState
	{
		protected override void OnEnable()
		{
			fsm.ui.DoAnimaion(true, false);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			fsm.ui.DoAnimaion(false, false);
			base.OnDisable();

		}

		private void OnBattleItemUse(InventoryEx item)
		{
			SendEvent("USE_ITEM");
		}
	}
}
