// Replaces HOTween (Holoville): the plugins the game builds, each holding the end value of a tween;
// PlugVector3X and PlugVector3Y move only their axis of a Vector3.
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
    public abstract class ABSTweenPlugin
    {
        internal readonly object endValue;
        internal readonly int axis;

        protected ABSTweenPlugin(object endValue, int axis = -1)
        {
            this.endValue = endValue;
            this.axis = axis;
        }
    }

    public class PlugDouble : ABSTweenPlugin
    {
        public PlugDouble(double endVal) : base(endVal)
        {
        }
    }

    public class PlugFloat : ABSTweenPlugin
    {
        public PlugFloat(float endVal) : base(endVal)
        {
        }
    }

    public class PlugVector3 : ABSTweenPlugin
    {
        public PlugVector3(Vector3 endVal) : base(endVal)
        {
        }
    }
}

namespace Holoville.HOTween.Plugins
{
    public class PlugVector3X : Core.ABSTweenPlugin
    {
        public PlugVector3X(float endVal) : base(endVal, 0)
        {
        }
    }

    public class PlugVector3Y : Core.ABSTweenPlugin
    {
        public PlugVector3Y(float endVal) : base(endVal, 1)
        {
        }
    }
}
