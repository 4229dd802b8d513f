/*
 * Registers this component as an obstructor of one grid node while enabled and removes it when
 * disabled, so the node's obstruction follows the object's active state.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.Tesla
{
    public class TeslaObstruction : MonoBehaviour
    {
        [SerializeField]
        TeslaGridNode _obstructedNode;
        [SerializeField]
        private bool _obstructWhenEnabled = true;

        void OnEnable()
        {
            if (_obstructWhenEnabled)
            {
                _obstructedNode.AddNodeObstructor(this);
            }
        }
        void OnDisable()
        {
            if (_obstructWhenEnabled)
            {
                _obstructedNode.RemoveNodeObstructor(this);
            }
        }
    }
}
