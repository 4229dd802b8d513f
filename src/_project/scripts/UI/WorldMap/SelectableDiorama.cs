/*
 * Holds a world-map diorama's halo object, neighbouring dioramas, scene name to load and balloon
 * waypoint, with no behaviour of its own.
 */
using Melbetix.Unity;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Sequences;
using System.Collections.Generic;
using UnityEngine;

public class SelectableDiorama : MonoBehaviour
{
    public GameObject Halo;
    public List<SelectableDiorama> Neighbors;
    public string SceneNameToLoad;

    public Transform BalloonWaypoint;    
}
