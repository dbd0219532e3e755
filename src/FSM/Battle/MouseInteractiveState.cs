using Fenratro.Controller;
using UnityEngine;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// A battle state driven by the mouse over the ground: each frame it casts a ray from the
    /// camera through the cursor onto the battle's ground, reports when the ray starts or stops
    /// hitting and where it points, and a left click on the ground is the
    /// action. While the UI has entered it, it also receives the keys.
    /// </summary>
    public abstract class MouseInteractiveState : BattleStateMachine.BattleState, IControllable
    {
        /// <summary> Longest ray from the camera. </summary>
        [SerializeField]
        private float raycastDistance = 200f;

        /// <summary> The cursor must move this far on the ground before a change is reported. </summary>
        [SerializeField]
        private float changeThreshold = 0.05f;

        /// <summary> Marker put at the point under the cursor while the ray hits. </summary>
        [SerializeField]
        private GameObject indicator = null;

        private bool isHitting;

        private Vector3 lastPoint;

        private RaycastHit lastHit;

        protected bool IsHitting => isHitting;

        protected Vector3 LastPoint => lastPoint;

        protected override void OnEnable()
        {
            base.OnEnable();
            isHitting = false;
            lastPoint = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        }

        protected override void OnDisable()
        {
            if (isHitting)
            {
                isHitting = false;
                IndicatortActive(false);
            }
            base.OnDisable();
        }

        protected virtual void Update()
        {
            var camera = fsm.cameraController != null && fsm.cameraController.Camera ? fsm.cameraController.Camera : Camera.main;
            if (!camera)
            {
                return;
            }

            var ray = camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit, raycastDistance, (int)fsm.groundMask, QueryTriggerInteraction.Ignore))
            {
                lastHit = hit;
                if (!isHitting)
                {
                    isHitting = true;
                    OnRaycastHit();
                    IndicatortActive(true);
                }
                if ((hit.point - lastPoint).sqrMagnitude > changeThreshold * changeThreshold)
                {
                    lastPoint = hit.point;
                    OnRaycastChange(hit.point);
                }
                if (Input.GetMouseButtonDown(0))
                {
                    OnAction(hit);
                }
            }
            else if (isHitting)
            {
                isHitting = false;
                lastPoint = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                OnRaycastLost();
                IndicatortActive(false);
            }
        }

        /// <summary>
        /// Shows or hides the marker under the cursor.
        /// </summary>
        protected virtual void IndicatortActive(bool active)
        {
            if (indicator)
            {
                indicator.SetActive(active);
            }
        }

        /// <summary>
        /// The point under the cursor moved.
        /// </summary>
        protected virtual void OnRaycastChange(Vector3 point)
        {
            if (indicator)
            {
                indicator.transform.position = point;
            }
        }

        /// <summary>
        /// The cursor came onto the ground.
        /// </summary>
        protected virtual void OnRaycastHit()
        {
        }

        /// <summary>
        /// The cursor left the ground.
        /// </summary>
        protected virtual void OnRaycastLost()
        {
        }

        /// <summary>
        /// The ground was clicked.
        /// </summary>
        protected abstract void OnAction(RaycastHit hit);

        /// <summary>
        /// Shows over every unit how far it is from the point and, when walking there costs AP,
        /// which skills would still reach it from there.
        /// </summary>
        protected void UpdateUnitDistance(Vector3 point, int cost)
        {
            fsm.Controller.PointUnitDistance(point, cost);
        }

        /// <summary>
        /// The number keys use the skills of the shortcut bar's first slots.
        /// </summary>
        public virtual void OnKeyDown(InputEventArgs e)
        {
            if (e.Key >= Key.SkillShortcut1 && e.Key <= Key.SkillShortcut6)
            {
                fsm.ui.OnShortcutClick(e.Key - Key.SkillShortcut1);
            }
        }

        public virtual void OnKeyUp(InputEventArgs e)
        {
        }

        public virtual void OnKeyHeld(InputEventArgs e)
        {
        }

        public virtual void OnMove(Vector2 direction)
        {
        }

        public virtual void OnRightStickMove(Vector2 direction)
        {
        }

        public virtual void OnMouseControl(bool isControl)
        {
        }
    }
}
