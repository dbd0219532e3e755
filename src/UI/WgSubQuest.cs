/*
 * Shows a quest's name with an icon chosen by its state, using one serialized sprite per state.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    internal class WgSubQuest : MonoBehaviour
    {
        [SerializeField]
        private Image IconImage;

        [SerializeField]
        private Sprite Completed;

        [SerializeField]
        private Sprite Failed;

        [SerializeField]
        private Sprite InProgress;

        [SerializeField]
        private Sprite None;

        [SerializeField]
        private Text NameText;

        public void SetData(QuestItem data)
        {
            NameText.text = data.Name;

            // A state outside the four cases leaves the previous sprite unchanged, while the name
            // is updated in every case.
            switch (data.CurrentType)
            {
                case QuestState.None:
                    IconImage.sprite = None;
                    break;

                case QuestState.InProgress:
                    IconImage.sprite = InProgress;
                    break;

                case QuestState.Completed:
                    IconImage.sprite = Completed;
                    break;

                case QuestState.Failed:
                    IconImage.sprite = Failed;
                    break;

                default:
                    break;
            }
        }
    }
}
