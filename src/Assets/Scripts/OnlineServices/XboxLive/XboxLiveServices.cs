using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay;
using UnityEngine;

namespace Melbetix.SuperLucky.Scripts.OnlineServices.XboxLive
{
    public class XboxLiveServices : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
