/*
 * An Artemis entity system that calls Update on every entity's TriggerEventCompoonent on each
 * processing pass, which runs that component's player sight check.
 */
using Artemis;
using Artemis.Attributes;
using Artemis.System;
using UnityEngine;
namespace Fenratro.Features
{
    [ArtemisEntitySystem]
    public class TriggerEvenSystem : EntityComponentProcessingSystem<TriggerEventCompoonent>
    {        
        public override void Process(Entity entity, TriggerEventCompoonent comp)
        {
            comp.Update();            
        }
    }
}
