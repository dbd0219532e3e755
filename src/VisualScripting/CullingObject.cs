/*
 * Visual-scripting node that registers a culling component for its GameObject with the game's
 * culler. It fires onEnter once the player comes within 3 units of the object's renderer bounds.
 * Awake creates the component, subscribes its level-change handlers and arms the enter check if
 * the player is already within the distance for the chosen culling level. OnEnable and OnDisable
 * add and remove the component from the culler, and Update keeps the culler and the bounds in step
 * with the transform.
 */
using Fenratro.Features;
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    [Node("進入被剃除的範圍")]
    public partial class CullingObject : MonoBehaviour
    {
        [Argument("剔除程度")]
        public CullingLevel level;

        [Output("進入剔除範圍")]
        public VoidEvent onEnter;
        [Output("離開剔除範圍")]
        public VoidEvent onExit;

        /// <summary>
        /// Shared by every instance and read once in the static constructor, so later changes to
        /// Game.PlayerFSM.Player are not picked up here.
        /// </summary>
        private static GameObject player;
        private CullingComponent component;
        private Bounds bounds;
        /// <summary>
        /// Arms the 3-unit proximity check in Update. Only Awake sets it and Update clears it after
        /// onEnter fires, so onEnter fires at most once per instance.
        /// </summary>
        private bool enter;
        private bool exit = true;

        static CullingObject()
        {
            player = Game.PlayerFSM.Player;
        }

        private void Awake()
        {
            component = new CullingComponent();
            component.OnCullingLevelIncrease += OnCullingLevelIncrease;
            component.OnCullingLevelDecrease += OnCullingLevelDecrease;
            var render = GetComponent<Renderer>();
            if (render != null)
            {
                // Without a Renderer the bounds stay at their default of zero size at the origin,
                // and the enter check is never armed.
                bounds = render.bounds;
                if (player && Vector3.Distance(player.transform.position, transform.position) <=
                    CullingManager.GetValueByLevel(level))
                {
                    enter = true;
                }
            }
        }

        private void OnDestroy()
        {
            component.OnCullingLevelIncrease -= OnCullingLevelIncrease;
            component.OnCullingLevelDecrease -= OnCullingLevelDecrease;
        }
        
        private void OnEnable()
        {
            if (Game.Culler == null)
                return;
            Game.Culler.Add(component, transform.position);
        }

        private void OnDisable()
        {
            if (Game.Culler == null)
                return;
            Game.Culler.Remove(component);
        }

        private void Update()
        {
            if (transform.hasChanged)
            {
                if (Game.Culler != null)
                    Game.Culler.Update(component, transform.position);
                // Only the center follows the transform. The size stays what the renderer reported
                // in Awake.
                bounds.center = transform.position;
                // Clearing the flag means the culler is told about a move once per change rather
                // than every frame.
                transform.hasChanged = false;
            }

            if (!enter)
                return;

            // ClosestPoint returns the player's own position when it lies inside the bounds, so
            // the distance is then 0 and the event fires.
            if (Vector3.Distance(bounds.ClosestPoint(player.transform.position), player.transform.position) <= 3f)
            {
                onEnter?.Invoke();
                enter = false;
            }
        }
    }
}
