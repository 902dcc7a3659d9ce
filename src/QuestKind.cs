using UnityEngine;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Configs;
using System.Runtime.CompilerServices;

namespace Corvette;

/// <summary>
/// The kinds of quest objective, from hunting to holding a position.
/// </summary>
public enum QuestKind { Hunt, Gather, Build, Explore, Boss, Hold }
