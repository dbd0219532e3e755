using System;
using System.Linq;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Features;

namespace Fenratro.Events
{
    /// <summary>
    /// The player's ambush of an NPC: allowed on Hard and above, on a living NPC that may be
    /// stolen from and has not been ambushed today (the same rules under which UITargetEntity
    /// offers it). The NPC is marked f_Ambushed and f_TodayDontAmbush, and a battle against it
    /// alone starts with the config id "AmbushEventHandler", which EndBattle recognises.
    /// </summary>
    public class AmbushEventHandler : IEventListener<AmbushEventArgs>
    {
        private const string AmbushedFlag = "f_Ambushed";
        private const string TodayDontAmbushFlag = "f_TodayDontAmbush";

        private readonly GameData playData;

        public AmbushEventHandler(GameData playData)
        {
            this.playData = playData;
        }

        public void OnEvent(EventArgs e)
        {
            OnEvent(e as AmbushEventArgs);
        }

        public void OnEvent(AmbushEventArgs e)
        {
            var npc = e?.TargetEntity?.GetComponent<NpcObjectComponent>()?.Npc;
            if (npc == null || e.TargetEntity.GetComponent<CharacterData>() == null)
            {
                return;
            }
            if (npc.CurrentStatus == NpcStatus.Dead || GameConfig.InvulnerableNpcId.Contains(npc.Id))
            {
                return;
            }
            if ((Difficult)playData.Difficulty < Difficult.Hard)
            {
                return;
            }
            if (!npc.Flag.TryGetValue(TodayDontAmbushFlag, out var today) || today != 0)
            {
                return;
            }

            npc.Flag[AmbushedFlag] = 1;
            npc.Flag[TodayDontAmbushFlag] = 1;

            var battle = Game.FSM.GetComponent<Fenratro.FSM.Main.Battle>();
            if (battle)
            {
                var config = new BattleConfig
                {
                    Id = nameof(AmbushEventHandler),
                    IsAmbush = true,
                    IncludeAroundUnit = false
                };
                config.CreateUnitInfo.Add(new BattleUnitInfo { NpcId = npc.Id, UnitParty = Party.Enemy });
                battle.Config = config;
            }
            Logger.Log("伏擊 " + npc.Id + " " + npc.Name);
            Game.FSM.SendEvent("BATTLE");
        }
    }
}
