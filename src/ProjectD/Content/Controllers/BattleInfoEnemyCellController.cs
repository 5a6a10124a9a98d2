/*
 * Shows one enemy as a character document in the "_CharModel" slot. The one-argument overload
 * builds a plain OutGameCharModel, and the two-argument overload builds a BattleTypeCharModel tied
 * to the given battle proto.
 */
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Content.Controllers
{
	public class BattleInfoEnemyCellController : WindowController
	{
		private BattleProto.EnemyInfo	_enemyInfo;

		public void SetEnemyInfo(BattleProto.EnemyInfo enemyInfo)
		{
			_enemyInfo = enemyInfo;

			OutGameCharModel	charModel	= new OutGameCharModel(enemyInfo);
			charModel.TryPrepare();

			BindDocument("_CharModel", charModel);
		}

		public void SetEnemyInfo(BattleProto.EnemyInfo enemyInfo, BattleProto battleProto)
		{
			_enemyInfo = enemyInfo;

			BattleTypeCharModel	charModel	= new BattleTypeCharModel(enemyInfo);
			// The battle proto is attached before TryPrepare runs.
			charModel.SetBattleProto(battleProto);
			charModel.TryPrepare();

			BindDocument("_CharModel", charModel);
		}

		/// <summary>
		/// The press and drag handlers are empty, so the cell does nothing on them.
		/// </summary>
		void OnPress(bool isDown)
		{
			// drop
		}

		void OnDragStart()
		{
			// drop
		}
	}
}
