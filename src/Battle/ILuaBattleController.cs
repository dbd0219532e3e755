/*
 * The calls a battle script can make on the running battle. They cover changing a unit's party,
 * area triggers, blackboard and achievement flags, winning, talks, party buffs, creating and
 * removing units, the camera, nearby units, AI changes, launch and property messages, music and
 * swapping a skill's formula.
 */
using Fenratro.Data;
using MoonSharp.Interpreter;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// What a battle script may ask of the battle: sides, areas, flags, talks, buffs, spawns and
    /// messages.
    /// </summary>
    public interface ILuaBattleController
    {
        void ChangeParty(BattleUnit unit, Party party);

        void CreateAreaTrigger(string pointName, float radius);

        void RemoveAreaTrigger(string pointName);

        bool CheckArea(BattleUnit unit, string areaName);

        void SetBlackboard(string flagNmae, int method, int value);

        bool CheckBlackboard(string flagNmae, int op, int value);

        void SetAchievementFlag(int mode, string flagName, int value, int method);

        /// <summary>
        /// Called with no argument, it passes true.
        /// </summary>
        void Win(bool win = true);

        /// <summary>
        /// The callback is optional and defaults to null.
        /// </summary>
        void Talk(string id, DynValue func = null);

        void PartAddBuff(int part, string id);

        void PartRemoveBuff(int part, string id);

        /// <summary>
        /// The position is given as three separate numbers rather than a Vector3.
        /// </summary>
        void CreateInfo(string id, int part, float x, float y, float z);

        void RemoveById(string id);

        void SetCameraPosition(Vector3 vector3);

        /// <summary>
        /// This overload takes an id instead of a coordinate.
        /// </summary>
        void SetCameraPosition(string id);

        BattleUnit[] GetAroundUnit(BattleUnit unit, float distance);

        void ChangeUnitAI(BattleUnit unit, string id);

        void PrintLaunch(BattleUnit unit, string message);

        void PrintLaunchWithStringTable(BattleUnit unit, string stringTableId);

        /// <summary>
        /// This overload names the unit by id instead of passing the unit.
        /// </summary>
        void PrintLaunchWithStringTable(string unitId, string stringTableId);

        void PrintProp(BattleUnit unit, string itemName, BattleProperty type, int value);

        void PlayBGM(string bgmName);

        void ReplaceSkillFormula(ISkillNode skill, string formulaId);
    }
}
