/*
 * Raised when a display holds no nav-cam image to copy; the message carries the display number.
 */
using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class NoNavCamImageAvailableException : Exception
    {
        public NoNavCamImageAvailableException(int display) : base("Display " + display + " holds no Nav-Cam image.")
        {
        }
    }
}
