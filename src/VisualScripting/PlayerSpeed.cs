/*
 * Node shell holding a single private speed field, with no inputs, outputs or behaviour declared.
 */
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.VisualScripting
{
    ///  玩家速度
    [Node("玩家速度")]
    public class PlayerSpeed : MonoBehaviour
    {
        private float orignalSpeed;
    }
}
