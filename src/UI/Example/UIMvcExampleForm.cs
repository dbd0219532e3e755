/*
 * Demonstrates a model–view–controller form. Awake wraps a new PlayerData in a
 * PlayerDataController and registers the form as its view. The button handlers change the model,
 * either directly or through the controller. UpdateView writes the model's name, money and
 * character list into three text fields. PlayerData raises PropertyChanged when a property is set
 * to a different value, and also when its character list gains or loses an item, so list edits
 * count as model changes.
 */
using Fenratro.UI;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Example
{
    public class UIMvcExampleForm : UIForm, IView<UIMvcExampleForm.PlayerData>
    {
        public Controller<PlayerData> Controller { get; set; }

        [SerializeField]
        private Text textName;
        [SerializeField]
        private Text textMoney;
        [SerializeField]
        private Text textCharacter;
        [SerializeField]
        private InputField inputName;

        protected override void Awake()
        {
            base.Awake();

            // The controller is kept only in this local, and the click handlers later reach it
            // through the Controller property.
            PlayerDataController controller = new PlayerDataController(new PlayerData());
            controller.AddView(this);
        }

        public void OnAddClick()
        {
            var controller = Controller as PlayerDataController;
            // The new name uses the count taken before adding, so with two characters already
            // listed the added entry is "Name 2".
            controller.AddCharacter($"Name {controller.Model.Character.Count}");
        }

        public void OnRemoveClick()
        {
            Controller.Model.Character.RemoveAt(0);
        }

        public void OnChangeClick()
        {
            // This writes straight to the model, and the Name setter raises PropertyChanged only
            // if the typed text differs from the current name.
            Controller.Model.Name = inputName.text;
        }

        public void UpdateView(PlayerData model)
        {
            textName.text = $"Name: {model.Name}";
            textMoney.text = $"Money: {model.Money}";
            // The character list is formatted with a selector that returns each string unchanged.
            textCharacter.text = $"Char: {model.Character.ToString(item => item)}";
        }

        public class PlayerDataController : NotifyPropertyChangedController<PlayerData>
        {
            public PlayerDataController(PlayerData model) : base(model)
            {
            }

            public void AddCharacter(string name)
            {
                Model.Character.Add(name);
            }

            public void RemoveUser(string name)
            {
                Model.Character.Remove(name);
            }
        }

        public class PlayerData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            EventBasedList<string> character;

            public virtual EventBasedList<string> Character
            {
                get => character;

                set
                {
                    // Assigning the value already held returns early, so no PropertyChanged is
                    // raised; Money and Name use the same guard.
                    if (character == value)
                    {
                        return;
                    }
                    character = value;
                    OnPropertyChanged(nameof(Character));
                }
            }

            int money;

            public virtual int Money
            {
                get => money;

                set
                {
                    if (money == value)
                    {
                        return;
                    }
                    money = value;
                    OnPropertyChanged(nameof(Money));
                }
            }

            string name;

            public virtual string Name
            {
                get => name;

                set
                {
                    if (name == value)
                    {
                        return;
                    }
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }

            public PlayerData()
            {
                // Assigning through the setter calls OnPropertyChanged here, but inside the
                // constructor no handler can be attached yet, so nobody is notified.
                Character = new EventBasedList<string>();
                Character.ItemAdded += Character_ItemAdded;
                // Removals go to the same handler as additions, so both kinds of edit report a
                // Character change.
                Character.ItemRemoved += Character_ItemAdded;
            }

            private void Character_ItemAdded(object sender, EventBasedList<string>.ItemChangeEventArgs e)
            {
                // The event args are built only when at least one handler is attached.
                if (PropertyChanged != null)
                {
                    var args = new PropertyChangedEventArgs(nameof(Character));
                    PropertyChanged(this, args);
                }
            }

            public virtual void OnPropertyChanged(string propertyName)
            {
                // Copying the delegate into a local makes the null check and the call use the same
                // handler list, even if a subscriber is removed in between.
                var handler = PropertyChanged;

                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
