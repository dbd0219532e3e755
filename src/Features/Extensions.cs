/*
 * Converts an entity's position, NPC and scheduler state to an EntitySaveData and back again. Save
 * records the full type name of each component it finds, and Load applies a section only if that
 * name was saved, so the two methods must agree on type names and dictionary keys. Most values
 * travel as strings, and the NPC status enum is stored as its integer.
 */
namespace Fenratro.Features
{
    using System.Linq;
	using Artemis;
	using Artemis.Interface;
    using Fenratro.Data;
	using Fenratro.Utility;

    public static class Extensions
    {
        /// <summary>
        /// 拿出需要的存檔資料
        /// </summary>
        public static EntitySaveData Save(this Entity entity , GameData playData)
        {
            if(entity == null) {
                return null;
            }
            
            var saveComponent = new EntitySaveData();

            if(entity.HasComponent<PositionComponent>()) {
                var comp = entity.GetComponent<PositionComponent>();
                saveComponent.components.Add(comp.GetType().FullName);
                saveComponent.position = comp.Position;
                saveComponent.forward = comp.Forward;
            }

			if(entity.HasComponent<NpcObjectComponent>()) {
                var comp = entity.GetComponent<NpcObjectComponent>();
                saveComponent.components.Add(comp.GetType().FullName);
                
                // Add npc data component
                saveComponent.flag = comp.Npc.Flag;
                saveComponent.IsRemove = comp.isRemove;

                saveComponent.npcdata.Add("TalkID", comp.Npc.TalkID );
                saveComponent.npcdata.Add("DefaultAnimation", comp.Npc.DefaultAnimation );
                saveComponent.npcdata.Add("DefScheduleId", comp.Npc.DefScheduleId );
                // The status is saved as its integer value, so a status with value 2 becomes "2",
                // and Load casts it back.
                saveComponent.npcdata.Add("CurrentStatus", ((int)comp.Npc.CurrentStatus).ToString());
            }

			if(entity.HasComponent<SchedulerComponent>()) {
                var comp = entity.GetComponent<SchedulerComponent>();
                saveComponent.components.Add(comp.GetType().FullName);
                saveComponent.scheduler.Add("SchedulerId" , comp.SchedulerId);
                saveComponent.scheduler.Add("NextIndex" , comp.NextIndex.ToString());
                saveComponent.scheduler.Add("NodeGUID" , comp.NodeGUID);
            }
            return saveComponent;
        }

        /// <summary>
        /// 進場景時，依據存檔載入資料
        /// </summary>
        [Fenratro.Utility.Sample]
        public static void Load(this Entity entity , EntitySaveData data)
        {
            // A null entity is ignored.
            if(entity == null) return;

            if(data.components.Contains(typeof(PositionComponent).FullName)) {
                
                // Adds a PositionComponent if the entity lacks one, so a saved position is always
                // applied.
                var pos = entity.FindComponent<PositionComponent>();
                pos.Position = data.position;
                pos.Forward = data.forward ;
            }

			 NpcObjectComponent NpcObjComp = null;
            // NPC data is applied only when the entity already has the component; it is never
            // created here.
            if(data.components.Contains(typeof(NpcObjectComponent).FullName) && entity.HasComponent<NpcObjectComponent>()) {
                NpcObjComp = entity.GetComponent<NpcObjectComponent>();

                // NpcObjectComponent data Load
                NpcObjComp.Npc.Flag = data.flag;
                NpcObjComp.isRemove = data.IsRemove;
                if(data.npcdata.ContainsKey("TalkID")) {
					// The saved talk id is resolved through game data, and an id that no longer
					// resolves leaves the current talk unchanged.
					NpcTalkItem comp = Game.Data.Get<NpcTalkItem>(data.npcdata["TalkID"]);

                    if(comp != null) {
                        NpcObjComp.Npc.TalkID = comp.Id;
                        NpcObjComp.Npc.TalkItem = comp;
                    }
                }
                if(data.npcdata.ContainsKey("DefaultAnimation")) {
                    NpcObjComp.Npc.DefaultAnimation = data.npcdata["DefaultAnimation"];
                }
                if(data.npcdata.ContainsKey("DefScheduleId")) {
                    NpcObjComp.Npc.DefScheduleId = data.npcdata["DefScheduleId"];
                }
                if(data.npcdata.ContainsKey("CurrentStatus")) {
                    // Parses strictly and throws on non-numeric text, unlike NextIndex below,
                    // which falls back to 0 when the text is not a number.
                    NpcObjComp.Npc.CurrentStatus = (Fenratro.Data.NpcStatus) int.Parse( data.npcdata["CurrentStatus"]);
                }
            }

			if(data.components.Contains(typeof(SchedulerComponent).FullName) ) {
                var comp = entity.GetComponent<SchedulerComponent>();
                string key = "SchedulerId";
                if(data.scheduler.ContainsKey(key)) {
                    comp.SchedulerId = data.scheduler[key];
                }

                key = "NextIndex";
                if(data.scheduler.ContainsKey(key)) {
                    int nextIndex;
                    int.TryParse(data.scheduler[key] , out nextIndex);
                    comp.NextIndex = nextIndex;
                }

                key = "NodeGUID";
                if(data.scheduler.ContainsKey(key)) {
                    comp.NodeGUID = data.scheduler[key];
                }
            }
        }

        /// <summary>
        /// Returns the entity's existing T, or creates, attaches and returns a new one.
        /// </summary>
        private static T FindComponent<T>(this Entity entity) where T : class, IComponent, new()
        {
            T comp;
            if(entity.HasComponent<T>()) {
                comp = entity.GetComponent<T>();
            }
            else {
                comp = new T();
                entity.AddComponent<T>(comp);
            }
            return comp;
        }
    }
}
