using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Fenratro.Utility;
using Fenratro.Flow;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Resource;
using Fenratro.UI;
using Ninject;
using DG.Tweening;
using Fenratro.Animation;
using Fenratro.Audio;
using System.Threading.Tasks;
using Fenratro.Features.Wearing;
using BehaviourMachine;
using Artemis;

namespace Fenratro.FSM.Main
{
    public class Performance : MainState
    {
        [Inject]
        public AudioManager Audio { private get; set; }
        [Inject]
        public IEntityManager EntityManager { private get; set; }
        [Inject]
        public UIManager UI { private get; set; }
        [Inject]
        public IResourceProvider Resource { private get; set; }
        private MovieEventGraph graph;
        private int maxPrallelCount = 500;
        private List<SchedulerComponent> list;
        private float fieldOfView;
        private Transform referenceTransform;
        private MovieEnumerator movie;
        public static Action<int, SchedulerComponent> onStart;
        private bool isStartMovie;


        [Button("重新執行")]
        public void ResetMovie()
        {
            isStartMovie = false;

            if (list != null && list.Count > 0)
            {
                list.ForEach((item) =>
                {
                    item.Stop();
                });
                list.Clear();
            }

            list = new List<SchedulerComponent>();
            referenceTransform = null;

            var args = fsm.eventArgs as PerformanceEventArgs;

            if (args.Graph != null)
            {
                graph = args.Graph;
            }
            else if (!args.Json.IsNullOrEmpty())
            {
                graph = new MovieEventGraph(args.Json);
            }
            else if (!args.MovieId.IsNullOrEmpty())
            {
                var path = string.Format(GameConfig.MovieEventPathFormat, args.MovieId);
                var json = Resource.LoadString(path);
                if (!json.IsNullOrEmpty())
                {
                    graph = new MovieEventGraph(json);
                }
            }

            if (graph == null)
            {
                return;
            }

            SetReferencePointValue();

            if (npcs.Count == 0)
            {
                if (GameConfig.IsMovieWaitNpc)
                {
                    Logger.Log("進movie前，等待所有NPC創完");
                    var handler = Game.Event.ObjectHandler;
                    if (handler.IsLoading)
                    {
                        handler.AllObjectCompleted += Completed;
                    } else
                    {
                        Completed();
                    }
                }
                else
                {
                    StartMovie();
                }
            }
        }

        public void Completed()
        {
            Game.Event.ObjectHandler.AllObjectCompleted -= Completed;
            Logger.Log("所有NPC創完，進入Movie");
            StartMovie();
        }

        protected override void OnEnable()
        {
            var avatarSystem = EntityManager.GetSystem<AvatarSystem>();
            avatarSystem.IsEnabled = true;
            avatarSystem.ForceOverride = true;
            avatarSystem.DynamicBoneEnabled = true;
            avatarSystem.IKEnabled = false;

            Game.PlayerFSM.Pause();
            fieldOfView = Game.CameraController.Camera.fieldOfView;
            Audio.PlayAreaBGM();
            ResetMovie();
            Shader.SetGlobalInt("_DisableDithering", 1);
        }
        private Vector3 SetReferencePointValue()
        {
            Transform parent = null;

            switch (graph.Target)
            {
                case ReferencePoint.Player:
                    parent = Game.PlayerFSM.Player.transform;
                    break;
                case ReferencePoint.EventBox:
                    var eventBox = EntityManager.GetComponent<EventCubeObjectComponent>(graph.Id);
                    if (eventBox != null && eventBox.Object != null)
                    {
                        parent = eventBox.Object.transform;
                    }
                    break;
                case ReferencePoint.None:
                    break;
                default:
                    break;
            }

            if (parent != null)
            {
                referenceTransform = new GameObject("MovieParent").transform;
                referenceTransform.SetParent(parent);
                referenceTransform.localPosition = Vector3.zero;
                referenceTransform.localEulerAngles = Vector3.zero;
                referenceTransform.SetParent(null);
            }

            var refVar = graph.AddVariableIfNotFound<Transform>(nameof(Transform));

            //把所有CreateRemoveNpcAction的npc都弄出來，之後動畫跑完會判斷物件是否還存在
            Dictionary<string, (NpcObjectComponent npc, CullingComponent cc)> dic = new Dictionary<string, (NpcObjectComponent npc, CullingComponent cc)>();

            foreach(var ins in graph.List)
            {
                //如果是CreateRemoveNpcAction就把對象寫入
                if (ins.Node is CreateRemoveNpcAction createRemoveNpcAction)
                {
                    var id = createRemoveNpcAction.id;
                    var entity = Game.EntityManager.GetEntity(id);

                    if (entity != null)
                    {
                        var npcComponent = entity.GetComponent<NpcObjectComponent>();
                        if (npcComponent != null)
                        {
                            if(createRemoveNpcAction.state == GameActionState.CreateAllAndHide)
                            {
                                var cullingComponent = entity.GetComponent<CullingComponent>();
                                if (npcComponent?.Object == null)
                                {
                                    cullingComponent.StopUpdate = true;

                                    entity.GetComponent<PositionComponent>().Position = Vector3.zero;
                                    if (!npcs.ContainsKey(id))
                                    {
                                        npcs.Add(id, npcComponent);
                                        npcComponent.OnCreated += OnCreated;
                                    }
                                    npcComponent.CreateObject();
                                    npcComponent.RegisterBehavior();
                                }

                                if (!dic.ContainsKey(id))
                                {
                                    dic.Add(id, (npcComponent, cullingComponent));
                                }
                            }
                        }
                    }
                }
            }

            //把MovieEventGraph的NpcObjectComponent設定為npc
            graph.AddVariableIfNotFound<Dictionary<string, (NpcObjectComponent npc, CullingComponent cc)>>(nameof(NpcObjectComponent)).SetValue(dic);

            refVar.SetValue(referenceTransform);

            return Vector3.zero;
        }
        private Dictionary<string, NpcObjectComponent> npcs = new Dictionary<string, NpcObjectComponent>();


        private void StartMovie()
        {
            if (isStartMovie)
            {
                return;
            }
            isStartMovie = true;

            UI.Close<UIMask>();
            this.movie = graph.GetEnumerator() as MovieEnumerator;

            AddMovieEnumerator(movie);
        }

        private async Task PreloadEffect(MovieEventGraph graph)
        {
            Logger.Log("特效 Preload 中...");
            var actions = graph.GetNodes<PlayAnimationAction>();

            if (!actions.HasData())
            {
                Logger.Log("沒有特效需要載入");
                return;
            }

            DateTime start = DateTime.Now;

            var eventNodes = actions
                .Select(
                    node => new 
                    {
                        node,
                        track = AnimatorEventPlayer.GetEventTrackByName(node.clipName) 
                    }
                )
                .Where(a => a.track != null)
                .Select(
                    a => a.track.EventList
                    .Where(x => x is EffectEventNode)
                    .Select(x => x as EffectEventNode));

            var effects = new List<GameObject>();

            foreach (var item in eventNodes)
            {
                foreach (var x in item)
                {
                    if (!x.prefabName.IsNullOrEmpty())
                    {
                        var path = string.Format(GameConfig.EffectPrefabPathFormat, x.prefabName);
                        var effect = await Resource.LoadAsync<GameObject>(path);
                        effects.Add(effect);
                    }
                }
            }

            var ts = DateTime.Now - start;
            Logger.Log($"特效 {effects.Count} 個 Preload 完畢，耗時 {ts.TotalMilliseconds}");
        }


        private void OnCreated(string id, Entity e)
        {
            if (npcs.ContainsKey(id))
            {
                npcs[id].OnCreated -= OnCreated;
                npcs.Remove(id);
            }
            else
            {
                return;
            }

            if (npcs.Count == 0)
            {
                if (GameConfig.IsMovieWaitNpc)
                {
                    Logger.Log("進movie前，等待所有NPC創完");
                    var handler = Game.Event.ObjectHandler;
                    if (handler.IsLoading)
                    {
                        handler.AllObjectCompleted += Completed;
                    }
                    else
                    {
                        Completed();
                    }
                }
                else
                {
                    StartMovie();
                }
            }
        }

        private void AddMovieEnumerator(MovieEnumerator enumerator)
        {
            Logger.Log(enumerator.StartIndex + "Start");

            enumerator.PrallelEvent += (int index) => {

                var next = new MovieEnumerator(graph, index);
                AddMovieEnumerator(next);
            };

            var movie = new SchedulerComponent(Game.Updater.Frame);
            movie.Completed += () => {

                list.Remove(movie);

                var condition = list.TrueForAll(item => item.Current == null);

                if (list.Count == 0 || condition)
                {
                    OnMovieEnd();
                    fsm.SendEvent("PERFORMANCEEND");
                }

                string log = string.Empty;

                for (int i = 0; i < list.Count; i++)
                {
                    if(list == null)
                    {
                        Debug.LogError("list == null !!");
                    }

                    if(list[i] == null)
                    {
                        Debug.LogError("list[i] == null !!");
                    }

                    if(list[i].Current == null)
                    {
                        Debug.LogError("list[i].Current == null !!");
                    }

                    var cl = list[i].Current == null ? "NULL, " : 
                        list[i].Current + " (" + list[i].Current.GetHashCode().ToString("X2") + "), ";
                    log = log + $"{enumerator.StartIndex} " + cl;
                }

                Logger.Log(log);

            };

            movie.Execute(enumerator);
            list.Add(movie);
            onStart?.Invoke(enumerator.StartIndex, movie);
        }

        private void OnMovieEnd()
        {
            var dic = graph.GetVariable<Dictionary<string, (NpcObjectComponent npc, CullingComponent cc)>>("NpcObjectComponent");

            if(dic != null)
            {
                foreach (var item in dic)
                {
                    //讓可以再剔除
                    if (item.Value.cc.StopUpdate)
                    {
                        item.Value.cc.StopUpdate = false;
                    }

                    //配合performance中的規則(出movie之後還是垃圾的就消掉)
                    var go = item.Value.npc.Object;
                    if (go != null && go.transform.position == Vector3.zero)
                    {
                        item.Value.npc.ObjectDestroy();
                    }
                }
            }
        }

        public override bool ProcessEvent(int eventID)
        {
            var battle = blackboard.GetFsmEvent("BATTLE");
            if (eventID == battle.id)
            {
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].Stop();
                    }
                    list.Clear();
                    OnMovieEnd();
                    var timer = new Timer(0.1f, () => { SendEvent(battle.id); });
                    timer.Start();
                    return false;
                }
            }
            return base.ProcessEvent(eventID);
        }
        protected override void OnDisable()
        {
            Logger.Log("End Performance");
            base.OnDisable();
            Game.CameraController.Camera.fieldOfView = fieldOfView;
            Game.CameraController.enabled = true;

            var component = Game.CameraController.gameObject.GetComponent<CameraLookAt>();
            if (component != null)
            {
                component.DestroyThisComponent();
            }

            if (list.Count > 0)
            {
                list.ForEach((item) =>
                {
                    item.Stop();
                });
                list.Clear();
            }

            if(referenceTransform != null)
            {
                referenceTransform.gameObject.DestoryImmediate();
                referenceTransform = null;
            }

            if (graph != null)
            {
                graph.Dispose();
            }
            Shader.SetGlobalInt("_DisableDithering", 0);

            EntityManager.GetSystem<AvatarSystem>().IsEnabled = false;

            Game.PlayerFSM.Resume();
        }

        /// <summary>
        /// Once the movie runs, the Cancel key skips it, as it skips the opening movies (UIMovie).
        /// </summary>
        private void Update()
        {
            if (isStartMovie && Input.GetKeyDown(Game.Input.GetKeyCode<Controller.KeyboardControl>(Controller.Key.Cancel)))
            {
                SkipMovie();
            }
        }

        [Button]
        public void Test()
        {
            foreach (var item in list)
            {
                Logger.LogError($"{item}     {item?.Current}");
            }
        }

        [Button("Skip")]
        public void SkipMovie()
        {
            if (!IsMoveCanSkip(graph.List.Select(n => n.Node).ToList()))
            {
                return;
            }
            Dictionary<int, OutputNode> dic = new Dictionary<int, OutputNode>();
            Dictionary<int, Dictionary<int, OutputNode>> prallelDic = new Dictionary<int, Dictionary<int, OutputNode>>();
            Dictionary<int, int> prallels = graph.Prallels;
            int startIndex = graph.StartIndex;
            var firstNode = graph.Output as OutputNode;
            dic.Add(startIndex, firstNode);
            if (prallels.ContainsKey(startIndex))
            {
                prallelDic.Add(startIndex, new Dictionary<int, OutputNode>());
            }
            //找出非平行宇宙節點
            int nextIndex = graph.List.Find(n => n.Node == firstNode).Next;
            while (nextIndex > 0)
            {
                var nextNode = graph.List[nextIndex].Node;
                if (nextNode != null)
                {
                    dic.Add(nextIndex, nextNode as OutputNode);
                }

                if (prallels.ContainsKey(nextIndex))
                {
                    prallelDic.Add(nextIndex, new Dictionary<int, OutputNode>());
                }

                nextIndex = graph.List.Find(n => n.Node == nextNode).Next;
            }
            //找出平行宇宙節點
            foreach (var item in prallels)
            {
                var index = item.Value;
                var prallelsStartNode = graph.List[index].Node;
                if (!prallelDic.ContainsKey(item.Key))
                {
                    prallelDic.Add(item.Key, new Dictionary<int, OutputNode>());
                }
                else
                {
                    var pDic = new Dictionary<int, OutputNode>();
                    pDic.Add(index, prallelsStartNode as OutputNode);
                    var nextPIndex = graph.List.Find(n => n.Node == prallelsStartNode).Next;
                    while (nextPIndex > 0)
                    {
                        var nextNode = graph.List[nextPIndex].Node;
                        if (nextNode != null)
                        {
                            pDic.Add(nextPIndex, nextNode as OutputNode);
                        }

                        nextPIndex = graph.List.Find(n => n.Node == nextNode).Next;
                    }
                    prallelDic[item.Key] = pDic;
                }
            }

            list.ForEach((x) => { x.Pause(); });

            foreach (var item in list)
            {
                OutputNode node;
                if (item.Current != null)
                {
                    node = item.Current as OutputNode;
                    if (node != null)
                    {
                        int runIndex = dic.Where(x => x.Value == node).Select(x => x.Key).DefaultIfEmpty(-1).First();

                        if (runIndex >= 0)
                        {
                            foreach (var node2 in dic.ToList())
                            {
                                if (node2.Key == runIndex)
                                {
                                    break;
                                }
                                dic.Remove(node2.Key);
                            }
                            foreach (var node3 in dic)
                            {
                                if (node3.Value is GameAction action)
                                {
                                    bool interrup = false;
                                    DoAction(action, out interrup);

                                    if (prallelDic.ContainsKey(node3.Key))
                                    {
                                        foreach (var node4 in prallelDic[node3.Key])
                                        {
                                            bool interrup1 = false;
                                            DoAction(node4.Value as GameAction, out interrup1);

                                            if (interrup1)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if (interrup)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The replayed movie ends: back to the world, and its talk is closed.
            OnMovieEnd();
            fsm.SendEvent("PERFORMANCEEND");
            UI.Close<UITalk>();
        }

        private void DoAction(GameAction action, out bool interrupt)
        {
            if (action is MovieTalkAction talkAction)
            {
                foreach (var item in GetActionsFormTalk(talkAction.talkId))
                {
                    interrupt = false;
                    if (item is GameAction action1)
                    {
                        DoAction(action1, out interrupt);
                    }

                    if (interrupt)
                    {
                        return;
                    }
                }
                interrupt = false;
                Logger.Log("略過TalkAction" + action.ToString());
            }
            else if (action is TimerAction)
            {
                interrupt = false;
                Logger.LogError("略過TimerAction" + action.ToString());
            }
            else if (action is ObjectTransformAction ms)
            {
                ms.duration = 0f;
                ms.Start();
                interrupt = false;
                Logger.LogError("略過ObjectTransform" + action.ToString());
            }
            else if (action is NpcMoveAction npcMove)
            {
                var moveAction = new ObjectTransformAction()
                {
                    duration = 0f,
                    objectId = npcMove.NpcID,
                    vector = npcMove.position,
                    mode = npcMove.NpcID.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase) ? ObjectMode.LogicODisplayX : ObjectMode.LogicOnly,
                    type = TransformType.Move,
                    isTurn = true
                };
                moveAction.Start();
                interrupt = false;
                Logger.LogError("略過NPC移動" + action.ToString());
            }
            else if (action is IRunnable runable)
            {
                runable.OnComplete();
                interrupt = false;
                Logger.LogError("略過其他Runable" + action.ToString());
            }
            else
            {
                action.GetValue();
                interrupt = false;
                Logger.LogError("略過" + action.ToString());
            }

        }

        private List<OutputNode> GetActionsFormTalk(string talkId)
        {
            List<OutputNode> list = new List<OutputNode>();
            var target = Game.Data.Get<NpcTalkItem>(talkId);
            var next = target;
            do
            {
                if (next.Action != null && next.Action.Count() > 0)
                {
                    foreach (var item in next.Action)
                    {
                        list.Add(item as OutputNode);
                    }
                }

                next = next.NextDialog;
            }
            while (next != null);

            return list;
        }

        private bool IsMoveCanSkip(List<OutputNode> movie)
        {
            var an = true;

            /*
             * 若有對話就繼續往下找
             * 若有進入戰鬥的節點則回傳false直接出迴圈
             * 
             */
            foreach (var item in movie)
            {
                if (item is BattleAction)
                {
                    an = false;
                    Logger.LogError("含有進入戰鬥指令，無法跳過");
                    break;
                }
                else if (item is MovieTalkAction mta)
                {
                    var list = GetActionsFormTalk(mta.talkId);
                    foreach (var item2 in list)
                    {
                        if (item2 is BattleAction)
                        {
                            an = false;
                            Logger.LogError("對話" + mta.talkId +"含有進入戰鬥指令，無法跳過");
                            break;
                        }
                    }

                    if (!an)
                    {
                        break;
                    }
                }
            }
            return an;
        }
    }
}
