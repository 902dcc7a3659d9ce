/*
 * A Harmony prefix on Player.SetControls turns block input into secondary-attack input while the
 * custodes spear is held, so right-click attacks instead of guarding.
 */
using System;
using Jotunn.Utils;
using UnityEngine;
using Random = UnityEngine.Random;
using BepInEx;
using HarmonyLib;

namespace Corvette;

[HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
public static class CustodesSpearRightClickPatch
{
    /// <summary>
    /// The ref parameters let SetControls receive the rewritten inputs; the void prefix never skips
    /// the original method.
    /// </summary>
    private static void Prefix(Player __instance, ref bool secondaryAttack, ref bool secondaryAttackHold, ref bool block, ref bool blockHold)
    {
        // 如果本次没有"右键"输入，什么都不改
        if (!block && !blockHold)
            return;

        // 检查当前是否是custodesspear
        var weapon = __instance.GetCurrentWeapon();
        // Only an exact shared-name match redirects input; other weapons block normally.
        if (weapon == null || weapon.m_shared.m_name != "$item_oblefen_custodesspear")
            return;

        // 把右键输入"转接"到 secondaryAttack，并且清掉 block 标志
        secondaryAttack       |= block;      // 第一次按下的那一帧
        secondaryAttackHold   |= blockHold;  // 长按持续的那些帧

        block      = false;  // 掐断"格挡"动作
        blockHold  = false;
    }
}
