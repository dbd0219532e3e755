/*
 * Test node exposing sample inputs, outputs and an editor button. FloatTest forwards its value to
 * onLightEvent, Update emits a slow cosine wave on onFloatEvent each frame, and the button writes
 * a message to the log.
 */
using Fenratro.Features;
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  測試用
    [Node("測試用")]
    public class TestNode : MonoBehaviour
    {
        [Output("測試輸出")]
        public VoidEvent    onTest;
        [Output("浮點數輸出")]
        public FloatEvent   onFloatEvent;
        [Output("整數輸出")]
        public IntegerEvent onIntegerEvent;
        /// 參數
        [Argument("參數")] public Color        color;
        /// 參數 2
        [Argument("參數 2")] public float value;
        ///  數字
        [Input("Number")]     public float      Number { get; set; }

        ///  測試
        [Input("測試")]
        public void Test()
        {
        }

        ///  浮點數測試
        [Input("浮點數測試")]
        public void FloatTest(float value)
        {
            // Forwards the value unchanged to onLightEvent, which, unlike the other events,
            // carries no Output attribute.
            onLightEvent?.Invoke(value);
        }

        public FloatEvent onLightEvent;

        void Update()
        {
            if (onFloatEvent != null)
            {
                // The cosine of Time.time × 0.1 swings between 1 and -1 with a period of about
                // 62.8 seconds (2π / 0.1). At 0 seconds it emits 1.
                float blink = Mathf.Cos(Time.time * 0.1f);
                onFloatEvent.Invoke(blink);
            }
        }

        [Button("測試按鈕")]
        public void TestButton()
        {
            Logger.Log("123", Logger.LogLevel.MESSAGE, "white");
        }
    }
}
