/*
 * Serializable base holding landing and lifted distance bytes, each starting at 1. Its setters
 * assign directly, with no range check and no SetValue call.
 */
using System;
using ToolLibrary;

namespace BelteTor
{
    [Serializable]
    public class LiftedDistanceParam : NotificationBase
    {
        private Byte _landingDistance = 1;
        private Byte _liftedDistance = 1;

        public Byte LandingDistance
        {
            get { return _landingDistance; }
            set { _landingDistance = value; }
        }

        public Byte LiftedDistance
        {
            get { return _liftedDistance; }
            set { _liftedDistance = value; }
        }
    }
}
