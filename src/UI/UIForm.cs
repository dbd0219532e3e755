using System;
using System.Collections.Generic;
using Fenratro.Controller;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
    /// <summary>
    /// A screen of the UI, made, shown and closed through UIManager; Close destroys it. While it is
    /// on top of the input stack it gets the keys and sticks (IControllable): the keys go to the
    /// input block of the current state, set with SetInput and chosen with EnterState, which moves
    /// the selection through its items and confirms or cancels the selected one.
    /// </summary>
    public class UIForm : UIBehaviour, IControllable
    {
        /// <summary>
        /// An input state of a form: an int or a value of the form's own state enum, compared with
        /// either.
        /// </summary>
        /// <summary>
        /// The state a form starts in.
        /// </summary>
        public enum UIState
        {
            Normal,
        }

        public struct StateId : IEquatable<StateId>
        {
            private readonly int value;

            public StateId(int value)
            {
                this.value = value;
            }

            public static implicit operator StateId(int value)
            {
                return new StateId(value);
            }

            public static implicit operator StateId(Enum value)
            {
                return new StateId(Convert.ToInt32(value));
            }

            public static bool operator ==(StateId a, StateId b)
            {
                return a.value == b.value;
            }

            public static bool operator !=(StateId a, StateId b)
            {
                return a.value != b.value;
            }

            public static bool operator <(StateId a, StateId b)
            {
                return a.value < b.value;
            }

            public static bool operator >(StateId a, StateId b)
            {
                return a.value > b.value;
            }

            public static bool operator <=(StateId a, StateId b)
            {
                return a.value <= b.value;
            }

            public static bool operator >=(StateId a, StateId b)
            {
                return a.value >= b.value;
            }

            public bool Equals(StateId other)
            {
                return value == other.value;
            }

            public override bool Equals(object obj)
            {
                return obj is StateId other && other.value == value;
            }

            public override int GetHashCode()
            {
                return value;
            }

            public override string ToString()
            {
                return value.ToString();
            }
        }

        private readonly Dictionary<int, UIInputSelectable> inputs = new Dictionary<int, UIInputSelectable>();

        /// <summary>The input block of the current state; null when the state has none.</summary>
        protected UIInputSelectable current;

        private bool closed;

        private bool hasInput;

        /// <summary>The manager that made the form; told when it closes.</summary>
        internal UIManager Manager { get; set; }

        /// <summary>The current input state; 0 until a state is entered.</summary>
        public StateId NowState { get; private set; }

        public bool IsClosed
        {
            get { return closed; }
        }

        /// <summary>
        /// Puts the form on top of the input stack (a form that takes the input while open), or
        /// takes it off; each only once. Closing the form takes it off.
        /// </summary>
        protected void TakeInput(bool take)
        {
            if (hasInput == take)
            {
                return;
            }
            hasInput = take;
            if (take)
            {
                Game.Input?.Push(this);
            }
            else
            {
                Game.Input?.Pop(this);
            }
        }

        /// <summary>
        /// The form has an input block of its own, for the buttons that stand on it outside its
        /// widgets' blocks.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (GetComponent<UIInputSelectable>() == null)
            {
                gameObject.AddComponent<UIInputSelectable>();
            }
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>Closes the form for good: the manager forgets it and it is destroyed.</summary>
        public virtual void Close()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            TakeInput(false);
            Manager?.Forget(this);
            Destroy(gameObject);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            closed = true;
            Manager?.Forget(this);
        }

        #region Input states
        public void SetInput(int state, UIInputSelectable input)
        {
            inputs[state] = input;
            if (NowState == state)
            {
                current = input;
            }
        }

        public void SetInput(Enum state, UIInputSelectable input)
        {
            SetInput(Convert.ToInt32(state), input);
        }

        /// <summary>Gives the keys to the input block of the state; entering the current state again does nothing.</summary>
        public void EnterState(int state)
        {
            inputs.TryGetValue(state, out var input);
            if (NowState == state && current == input)
            {
                return;
            }
            NowState = state;
            current = input;
            if (current != null)
            {
                current.Enter();
            }
        }

        public void EnterState(Enum state)
        {
            EnterState(Convert.ToInt32(state));
        }
        #endregion

        #region IControllable
        public virtual void OnKeyDown(InputEventArgs e)
        {
            if (current != null)
            {
                current.OnKeyDown(e);
            }
        }

        public virtual void OnKeyHeld(InputEventArgs e)
        {
        }

        public virtual void OnKeyUp(InputEventArgs e)
        {
            if (current != null)
            {
                current.OnKeyUp(e);
            }
        }

        public virtual void OnMouseControl(bool isControl)
        {
        }

        public virtual void OnMove(Vector2 direction)
        {
        }

        public virtual void OnRightStickMove(Vector2 direction)
        {
        }
        #endregion
    }
}
