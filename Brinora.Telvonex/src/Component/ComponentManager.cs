using System.Collections;

namespace Brinora.Telvonex.Component
{
    public class ComponentManager
    {
        private ArrayList fComponents = new ArrayList();
        private IComponent fActiveComponent;

        public event CurComponentChangedEventHandler ActiveComponentChanged;

        public ComponentManager()
        {
        }

        public IComponent AcitveComponent
        {
            get { return fActiveComponent; }
            set
            {
                if (fActiveComponent == value)
                    return;
                fActiveComponent = value;
                if (ActiveComponentChanged != null)
                    ActiveComponentChanged(value);
            }
        }

        public void AddComponent(IComponent component)
        {
            lock (fComponents)
            {
                if (!HasComponent(component.Identifier))
                    fComponents.Add(component);
            }
        }

        public IComponent[] GetComponents()
        {
            lock (fComponents)
            {
                return (IComponent[])fComponents.ToArray(typeof(IComponent));
            }
        }

        public IComponent GetComponent(string id)
        {
            lock (fComponents)
            {
                foreach (IComponent component in fComponents)
                {
                    if (component.Identifier == id)
                        return component;
                }
                return null;
            }
        }

        public bool HasComponent(string id)
        {
            return GetComponent(id) != null;
        }
    }
}
