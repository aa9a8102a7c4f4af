// Stand-in for the NX host (NXOpen.dll): the layer states a part keeps (read and set as a whole) and the display
// manager's blanking and unblanking of objects.
using System.Collections.Generic;
using System.Linq;

namespace NXOpen
{
    public static partial class Layer
    {
        /// <summary>The states of the layers 1 to 256.</summary>
        public class StateCollection
        {
            internal readonly Dictionary<int, State> States = new Dictionary<int, State>();

            public void SetState(int layer, State state) => States[layer] = state;
        }

        public partial class LayerManager
        {
            /// <summary>The states set on layers other than the work layer.</summary>
            private readonly Dictionary<int, State> states = new Dictionary<int, State>();

            public int WorkLayer
            {
                get
                {
                    UF.UFSession.GetUFSession().Layer.AskWorkLayer(out int work);
                    return work;
                }
            }

            public StateCollection GetStates()
            {
                var collection = new StateCollection();
                for (int layer = 1; layer <= 256; layer++) collection.SetState(layer, GetState(layer));
                return collection;
            }

            /// <summary>Sets the layers' states; the work layer stays the work layer.</summary>
            public void SetStates(StateCollection stateCollection)
            {
                foreach (var item in stateCollection.States.Where(s => s.Key != WorkLayer)) states[item.Key] = item.Value;
            }
        }
    }

    public partial class Session
    {
        public DisplayManager DisplayManager { get; } = new DisplayManager();
    }

    public class DisplayManager
    {
        internal DisplayManager() { }

        public void UnblankObjects(DisplayableObject[] objects)
        {
            foreach (var obj in objects) obj.IsBlanked = false;
        }

        public void BlankObjects(DisplayableObject[] objects)
        {
            foreach (var obj in objects) obj.IsBlanked = true;
        }
    }
}
