/*
 * Converts a year number into a two-character stem-and-branch name and an hour of the day into a
 * traditional double-hour label, both by plain dictionary lookups on static tables.
 */
using System.Collections.Generic;
using Fenratro.Flow;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Features
{
    public static class ChineseTime
    {
        /// <summary>
        /// Each double-hour covers two clock hours and starts at an odd hour, so 23 and 0 both give
        /// 子時 and 1 and 2 both give 丑時; the first hour of each pair ends in 初 and the second in 正.
        /// </summary>
        private static Dictionary<int, string> hourMapping = new Dictionary<int, string>()
        {
            { 23, "子時初" },
            {  0, "子時正" },
            {  1, "丑時初" },
            {  2, "丑時正" },
            {  3, "寅時初" },
            {  4, "寅時正" },
            {  5, "卯時初" },
            {  6, "卯時正" },
            {  7, "辰時初" },
            {  8, "辰時正" },
            {  9, "巳時初" },
            { 10, "巳時正" },
            { 11, "午時初" },
            { 12, "午時正" },
            { 13, "未時初" },
            { 14, "未時正" },
            { 15, "申時初" },
            { 16, "申時正" },
            { 17, "酉時初" },
            { 18, "酉時正" },
            { 19, "戌時初" },
            { 20, "戌時正" },
            { 21, "亥時初" },
            { 22, "亥時正" },
        };

        private static Dictionary<int, string> yearMapping1 = new Dictionary<int, string>()
        {
            { 0, "庚" },
            { 1, "辛" },
            { 2, "壬" },
            { 3, "癸" },
            { 4, "甲" },
            { 5, "乙" },
            { 6, "丙" },
            { 7, "丁" },
            { 8, "戊" },
            { 9, "己" },
        };

        private static Dictionary<int, string> yearMapping2 = new Dictionary<int, string>()
        {
            {  0, "申" },
            {  1, "酉" },
            {  2, "戌" },
            {  3, "亥" },
            {  4, "子" },
            {  5, "丑" },
            {  6, "寅" },
            {  7, "卯" },
            {  8, "辰" },
            {  9, "巳" },
            { 10, "午" },
            { 11, "未" },
        };

        public static string GetYear(int year)
        {
            // Year 2020 gives 2020 % 10 = 0 and 2020 % 12 = 4, so 庚 and 子 combine to 庚子. A
            // negative year leaves a negative remainder, which is not a key, so the lookup throws
            // KeyNotFoundException.
            var y1 = year % 10;
            var s1 = yearMapping1[y1];

            var y2 = year % 12;
            var s2 = yearMapping2[y2];

            return s1 + s2;
        }

        public static string GetHour(int hour)
        {
            // Any value outside 0–23 returns the 未知 string instead of throwing.
            if (hourMapping.ContainsKey(hour))
            {
                return hourMapping[hour];
            }
            else
            {
                return "未知";
            }
        }
    }
}
