/*
 * Contracts for sampling a floating height, tracking gun firing and shots, and locating carried
 * mech slots.
 */
using UnityEngine;

namespace Corvette;

public interface IFloatPlane
{
    float FloatLevel(Vector3 point);
}

public interface IGunWear
{
    bool CanFire();
    void AddShot();
}

public interface IMechCarrier
{
    int SlotCount { get; }

    Vector3 SlotLocal(int slot, float mechScale);

    float HookRadius { get; }

    float HookMinHeight { get; }
}
