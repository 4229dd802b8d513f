/*
 * Declares a component marked obsolete that holds one flag and has no behaviour.
 */
using System;
using Melbetix.SuperLucky.Camera;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;

[Obsolete("DO NOT USE - BAD!!!!")]
public class ForceCameraToLookAtMeInPlayMode : MonoBehaviour 
{
    bool _triedForLookController;
}
