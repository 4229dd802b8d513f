/*
 * Each frame this adds fractional ammo to the linked launcher, either all the time or only while a
 * regenerate input is held. It then fires one shot on a fire press, unless key firing is off, the
 * player is regenerating in regenerate-only mode, or the game is paused.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Input;
using UnityEngine;

public class PlayerProjectileLauncherController : MonoBehaviour
{
    public ProjectileLauncher Launcher;

    public bool FireOnKeyPress;
    public bool OnlyRegenerateAmmoOnKeyPress;
    public float AmmoRegenerationRate = 2;
    private float _gainingAmmo;

    private void Update()
    {
        if(Launcher == null)
        {
            return;
        }

        var isRegenerating = Input.GetKey(KeyCode.Z) || GlobalInputManager.Action3.IsPressed || GlobalInputManager.Action4.IsPressed;
        if(!OnlyRegenerateAmmoOnKeyPress || isRegenerating)
        {
            _gainingAmmo += AmmoRegenerationRate * Time.deltaTime;
            // Partial ammo carries over between frames: at rate 2 and 0.016 s per frame, about 32
            // frames pass before a whole round is added, and the leftover fraction is kept.
            if(_gainingAmmo >= 1f)
            {
                var wholeValue = (int)_gainingAmmo;
                _gainingAmmo -= wholeValue;

                Launcher.Ammo += wholeValue;
            }
        }

        if(!FireOnKeyPress)
        {
            return;
        }

        // In regenerate-only mode, holding a regenerate input blocks firing.
        if(OnlyRegenerateAmmoOnKeyPress && isRegenerating)
        {
            return;
        }

        if(TimeController.IsGamePaused())
        {
            return;
        }

        if(Input.GetKeyDown(KeyCode.Space) || GlobalInputManager.Action1.WasPressed)
        {
            Launcher.FireSingle();
        }
    }
}
