/*
 * Runs the NPC conversation panel. In Awake a CtrlTalk controller is created and given this form's
 * methods as callbacks. Through them it sends narration, dialog lines, answer lists and the end of
 * the talk, and the form draws them and passes player input back. Dialog lines fill the name, text
 * and portrait group, narration fills the aside group, and answers are WgTalkButton cells under
 * buttonParent. Show pushes the form onto the input stack and sends "UIOPEN"; Close undoes both,
 * detaches the controller and runs the callback given to SetTalk.
 */
using Fenratro.Controller;
using Fenratro.GameInput;
using Fenratro.Data;
using Fenratro.Resource;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Fenratro.Audio;
using Ninject;
using BehaviourMachine;

namespace Fenratro.UI
{
    public class UITalk : UIForm, IView<NpcTalkItem>
    {
        /// <summary>
        /// NextTalk, SetTalk and OpenButtonList read this as a CtrlTalk. Close sets it to null, so
        /// a later SetTalk falls through to Close unless a controller is attached again.
        /// </summary>
        public Controller<NpcTalkItem> Controller { get; set; }

        [Inject]
        public InputManager Input { private get; set; }

        [SerializeField]
        private GameObject dialogGrpup;
        [SerializeField]
        private Image headImage;
        [SerializeField]
        private Text dialogTxt;
        [SerializeField]
        private Text dialogNameTxt;

        [SerializeField]
        private GameObject asideGrpup;
        [SerializeField]
        private Text asideTxt;
        [SerializeField]
        private Sprite buttonCircle;
        [SerializeField]
        private Sprite buttonArrow;

        [SerializeField]
        private WgButton buttonNext;

        [SerializeField]
        private Image SelectObject;
        [SerializeField]
        private GameObject buttonParent;
        [SerializeField]
        private List<WgTalkButton> buttonList = new List<WgTalkButton>();

        [SerializeField]
        private WgNext wgNext;

        /// <summary>
        /// Callback passed to SetTalk; Close invokes it once and then clears it.
        /// </summary>
        System.Action Endtalk;
        /// <summary>
        /// Layout position of the answer list, captured in Ini before the list is moved aside and
        /// restored by EnterOption.
        /// </summary>
        Vector3 defButtonPos;

        #region Utility
        enum TalkState
        {
            None,
            Dialog,
            Option,
            
        }
        [DisplayName("每一個字的速度(秒)")]
        [SerializeField]
        private float talkSpeed;
        [DisplayName("斷句的休息時間(秒)")]
        [SerializeField]
        private float sentenceDelay;
        /// <summary>
        /// Gates NextTalk: while false, a press only sets it to true and does not advance the
        /// controller.
        /// </summary>
        private bool talkFinished = false;
        private int charIndex = 0;
        #endregion
        public void UpdateView(NpcTalkItem model)
        {
         
        }

        /// <summary>
        /// Ini must run before the SetInput calls, because it adds the UIInputSelectable to
        /// buttonParent when one is missing, and the layer-2 call reads that component.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Ini();
            SetInput(1, buttonNext.transform.GetComponentInParent<UIInputSelectable>());
            SetInput(2, buttonParent.GetComponent<UIInputSelectable>());
        }
        protected override void Start()
        {
            base.Start();
        }
        public override void OnKeyHeld(InputEventArgs e)
        {

        }
        /// <summary>
        /// This Push is matched by the Pop in Close, and "UIOPEN" here by the FINISHED event sent
        /// there.
        /// </summary>
        public override void Show()
        {
            base.Show();
            Game.FSM.SendEvent("UIOPEN");
            Input.Push(this);
        }
        void Ini()
        {  
            var fakeData = new NpcTalkItem
            {
                Id = "UITalk"
            };
            // Each callback maps a controller event to a method here: narration, a dialog line, an
            // answer list with its count, entering option choice, leaving it without an answer,
            // and the end of the talk, which closes the form.
            new CtrlTalk(fakeData,Game.Setting.TalkVoiceOpen)
            {
                AsideView = AsideView,
                EndView = Close,
                EndSelect = NoSelect,
                RefreshButton = OpenButtonList,
                EnterOption = EnterOption,
                DefaultView = DefaultView
            }.AddView(this);
            buttonNext.Confrim.DownEvent.AddListener(NextTalk);
            // The answer list is hidden by moving it to local x 4000 rather than by deactivating
            // it; NoSelect and OpenButtonList move it there again, and EnterOption brings it back
            // to defButtonPos.
            defButtonPos = buttonParent.transform.localPosition;
            buttonParent.transform.localPosition = new Vector3(4000, 0, 0);

            // The answer list is an input block of its own (layer 2), apart from the next button's.
            if (buttonParent.GetComponent<UIInputSelectable>() == null)
            {
                buttonParent.AddComponent<UIInputSelectable>();
            }
            // Buttons already under buttonParent replace the serialized list, so OpenButtonList
            // creates only the ones still missing.
            buttonList = buttonParent.GetComponentsInChildren<WgTalkButton>().ToList();

        }
        /// <summary>
        /// Narration mode turns the dialog group off and the aside group on before setting the
        /// text; the guards call SetActive only when the state must change.
        /// </summary>
        void AsideView(string message)
        {
            if(dialogGrpup.activeSelf)
            {
                dialogGrpup.SetActive(!dialogGrpup.activeSelf);
            }
            if (!asideGrpup.activeSelf)
            {
                asideGrpup.SetActive(!asideGrpup.activeSelf);
            }
            asideTxt.text = message;
           
        }

        void DefaultView(string name,string message,Sprite sprit)
        {
            if(!dialogGrpup.activeSelf)
            {
                dialogGrpup.SetActive(!dialogGrpup.activeSelf);
            }
            if (asideGrpup.activeSelf)
            {
                asideGrpup.SetActive(!asideGrpup.activeSelf);
            }
            
            talkFinished = false;
            wgNext.Hide();
            // An Image with no sprite draws as a plain white rectangle, so the portrait is made
            // transparent when sprit is null.
            headImage.color= sprit==null?Color.clear:Color.white;
            headImage.sprite = sprit;
            dialogNameTxt.text = name;
            dialogTxt.text = string.Empty;
            dialogTxt.text = message;
            // The whole message is placed at once, so the line counts as finished and the next
            // NextTalk advances the controller.
            talkFinished = true;
            wgNext.Show();
        }
        IEnumerator ShowTalkMsg(string msg)
        {
            charIndex = 0;
            float currentTime = talkSpeed;
            bool specialChar = false;
            bool specialCharPre = false;
            foreach (char word in msg)
            {
                dialogTxt.text += word;
                charIndex++;
                if (word == '<' && (!specialChar))
                {
                    specialChar = true;
                  
                }
                if (word == '/')
                {
                    if (specialChar)
                    {
                        specialCharPre = true;
                    }
                }
                if (word == '>')
                {
                    if (specialCharPre)
                    {
                        specialChar = false;
                        specialCharPre = false;
                    }
                }
                if (!specialChar)
                {
                    switch(word.ToString())
                    {
                        case "，":
                        case "。":
                            currentTime = sentenceDelay;
                            break;
                        default:
                            currentTime = talkSpeed;
                            break;
                    }
                    yield return new WaitForSeconds(currentTime);
                    if (talkFinished)
                    {
                        dialogTxt.text = msg;
                        wgNext.Show();
                        break;
                    }
                    if (charIndex >= msg.Length)
                    {
                        talkFinished = true;
                        wgNext.Show();
                        break;
                    }
                }
             
            }
        }
        /// <summary>
        /// While a line is unfinished, the first press only marks it finished; the next press asks
        /// the controller for the next step.
        /// </summary>
        public void NextTalk()
        {
            if (!talkFinished)
            {
                talkFinished = true;
                return;
            }
            (Controller as CtrlTalk)?.Next();
        }
        public void SetTalk(NpcTalkItem node, Action callBack = null)
        {
            if(Controller is CtrlTalk talk)
            {
                // The callback is stored only when a controller is present; in the other branch
                // the new callBack is dropped and Close runs whatever Endtalk already held.
                Endtalk = callBack;
                talk.GetTalk(node);

                return;
            }
            Close();
        }
  
        public override void Close()
        {
            Controller?.RemoveView(this);
            Controller = null;
            // Endtalk is invoked and then cleared, so the callback runs at most once per SetTalk.
            Endtalk?.Invoke();
            Endtalk = null;
    
            Input.Pop(this);

            Game.FSM.SendEvent(GlobalBlackboard.FINISHED);

            base.Close();
        }

        /// <summary>
        /// Called when the talk leaves option choice without an answer: hides the list and returns
        /// the form to the Dialog state.
        /// </summary>
        void NoSelect()
        {
            buttonParent.transform.localPosition = new Vector3(4000, 0, 0);
            EnterState((int)TalkState.Dialog);
        }
        void OpenButtonList(int total)
        {
            CtrlTalk talk = Controller as CtrlTalk;
            buttonParent.transform.localPosition = new Vector3(4000, 0, 0);

            // Answer buttons are made under buttonParent until there is one for each option.
            for (int i = buttonList.Count; i < total; i++)
            {
                // Buttons are only added, never removed. With 2 existing buttons and total 4,
                // Option3 and Option4 are created; with total 1, both existing buttons stay.
                var button = new GameObject("Option" + (i + 1), typeof(RectTransform)).AddComponent<WgTalkButton>();
                button.transform.SetParent(buttonParent.transform, false);
                buttonList.Add(button);
            }
            for (int i = 0; i<buttonList.Count;i++)
            {
                // Every button, including any beyond total, has its Confrim listeners removed
                // before UpdateCell gets it with its index, so handlers from an earlier answer
                // list do not stay attached.
                buttonList[i].Confrim.DownEvent.RemoveAllListeners();
                talk.UpdateCell(buttonList[i], i);
            }
        }
        void EnterOption()
        {
            buttonParent.transform.localPosition = defButtonPos;
            EnterState((int)TalkState.Option);
            // With mouse input no button is preselected; keyboard and gamepad need a selected
            // object to navigate from.
            if (Input.CurrentInput.InputType == InputType.Mouse)
            {
                return;
            }
            //手把或鍵盤操作
            var firstSelumct= buttonList.FindIndex((b) =>
            {
                return b.IsActive();
            }); 
            // The first button whose IsActive returns true becomes both the form's current input
            // target and the EventSystem selection.
            current.SetCurrent(buttonList[firstSelumct].gameObject);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(buttonList[firstSelumct].gameObject);
        }
    }
}
