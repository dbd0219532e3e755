/*
 * Carries a dialogue request: the talk data, a callback handed to the talk UI, the entity spoken
 * to and whether the player turns toward it.
 */
using System;
using Artemis;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Events
{
    public class TalkEventArgs : EventArgs
    {
        public NpcTalkItem TalkItem { get; set; }
        public Action CallBack { get; set; }
        public Entity TargetEntity { get; set; }
        public bool FaceTo { get; set; } = true;
    }
}
