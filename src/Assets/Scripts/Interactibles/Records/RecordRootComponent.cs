/*
 * Groups record elements under one identifier per game object and hands them to the record system.
 * The identifier is built on first registration from a type string, optionally followed by the
 * world position, and is used to get a register from SuperLuckyRecordManager.Instance. The static
 * RegisterAttachedElement helpers find the nearest RecordRootComponent above a component, or add
 * one to the object returned by FindLocalEvents, and then forward the registration to it. Each
 * element the register returns is kept in a list, so OnDestroy can serialize any element still
 * marked as needing it. CalculateComponentPath builds a slash-separated path from the root down to
 * a component.
 */
using Melbetix.Events;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Melbetix.SuperLucky.Records
{
    public class RecordRootComponent : MonoBehaviour
    {
        /// <summary>
        /// Type part of the identifier. Reset sets it to the lowercased object name, while
        /// AddIfMissing sets it to the name as it stands when TryEnsureComponent reports true.
        /// </summary>
        [SerializeField] string _objectTypeID;
        /// <summary>
        /// When true, the position is appended, so two objects of the same type at different places
        /// get different identifiers.
        /// </summary>
        [SerializeField] bool _usePositionWhenCalculatingID = true;
        /// <summary>
        /// Created once in Initialize and reused for every later registration on this root.
        /// </summary>
        SuperLuckyRecordManager.ElementRegister _register;
        string _calculatedID;
        bool _initialized;
        /// <summary>
        /// Only non-null elements from the register are added, and they stay here until
        /// destruction.
        /// </summary>
        List<RecordElement> _elements = new List<RecordElement>();

        static public RecordRootComponent AddIfMissing(GameObject go)
        {
            RecordRootComponent component;
            if (go.TryEnsureComponent<RecordRootComponent>(out component))
            {
                component._objectTypeID = component.name;
            }
            return component;
        }

        /// <summary>
        /// Null until the first RegisterElement call runs Initialize.
        /// </summary>
        public string Id { get { return _calculatedID; } }

        void Reset()
        {
            _objectTypeID = name.ToLower();
        }

        string CalculateID()
        {
            if (_usePositionWhenCalculatingID)
            {
                var pos = transform.position;
                return string.Format("{0}@{1:0.00}-{2:0.00}-{3:0.00}", _objectTypeID, pos.x, pos.y, pos.z);
            }
            else
            {
                return _objectTypeID;
            }
        }

        void Initialize()
        {
            // Guard so that later registrations reuse the same identifier and register instead of
            // creating new ones.
            if (_initialized)
                return;

            _initialized = true;

            _calculatedID = CalculateID();
            // SuperLuckyRecordManager.Instance must already exist when the first element
            // registers.
            _register = SuperLuckyRecordManager.Instance.CreateLevelElementRegister(_calculatedID);
        }

        /// <summary>
        /// Flushes elements still marked NeedsSerialization into their tables before the object
        /// goes away, so pending changes are not lost.
        /// </summary>
        private void OnDestroy()
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                var element = _elements[i];
                if (element.State == RecordElement.ChangeState.NeedsSerialization)
                {
                    element.SerializeToTable();
                }
            }
        }

        /// <summary>
        /// The root's own name is left out of the path. For root R with child Arm/Lamp holding a
        /// Light, the list fills as [Light, Lamp, Arm] and reads back reversed as "Arm/Lamp/Light".
        /// A component on the root itself gives just "Light", and with no root the result is only
        /// the type name.
        /// </summary>
        static public string CalculateComponentPath(Component component)
        {
            var root = component.GetComponentInParent<RecordRootComponent>();
            if (root == null)
            {
                return component.GetType().Name;
            }
            var componentTransform = component.transform;
            var rootTransform = root.transform;

            var sb = new StringBuilder();
            var pathContent = new List<string>();
            pathContent.Add(component.GetType().Name);

            // Ends at the root, which GetComponentInParent found on this object or one of its
            // ancestors.
            while (componentTransform != rootTransform)
            {
                pathContent.Add(componentTransform.name);
                componentTransform = componentTransform.parent;
            }
            for (int i = pathContent.Count - 1; i >= 0; i--)
            {
                sb.Append(pathContent[i]);
                if (i > 0)
                {
                    sb.Append('/');
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Calls Initialize first, so the register and Id exist before use. A null result from the
        /// register is passed back to the caller and is not tracked.
        /// </summary>
        public RecordElement RegisterElement(string id, ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
        {
            Initialize();

            var element = _register.RegisterElement(id, serializer, minPermanence, maxPermanence);

            if (element != null)
            {
                _elements.Add(element);
            }
            
            return element;
        }

        /// <summary>
        /// Uses the serializer's type name as the id, so two serializers of the same type under one
        /// root would ask for the same id.
        /// </summary>
        public RecordElement RegisterElement(ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
        {
            return RegisterElement(serializer.GetType().Name, serializer, minPermanence, maxPermanence);
        }

        /// <summary>
        /// Default permanence range is Checkpoint to Level.
        /// </summary>
        public RecordElement RegisterElement(ISerializeToObjectTable serializer)
        {
            return RegisterElement(serializer, RecordPermanence.Checkpoint, RecordPermanence.Level);
        }

        /// <summary>
        /// Returns null for a null component. When no root exists above the component, a root is
        /// added to the object returned by FindLocalEvents(true) and the element registers there.
        /// </summary>
        static public RecordElement RegisterAttachedElement(string id, Component component, ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
        {
            if (component == null)
                return null;
            
            var root = component.GetComponentInParent<RecordRootComponent>();
            if (root == null)
            {
                var localEvents = component.FindLocalEvents(true);
                root = AddIfMissing(localEvents.gameObject);
            }
            return root.RegisterElement(id, serializer, minPermanence, maxPermanence);
        }

        static public RecordElement RegisterAttachedElement(string id, ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
        {
            // Only serializers that are themselves Components can be attached. Any other
            // serializer returns null.
            var component = serializer as Component;
            if (component == null)
            {
                return null;
            }

            return RegisterAttachedElement(id, component, serializer, minPermanence, maxPermanence);
        }

        static public RecordElement RegisterAttachedElement(ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
        {
            return RegisterAttachedElement(serializer.GetType().Name, serializer, minPermanence, maxPermanence);
        }

        static public RecordElement RegisterAttachedElement(ISerializeToObjectTable serializer)
        {
            return RegisterAttachedElement(serializer, RecordPermanence.Checkpoint, RecordPermanence.Level);
        }
    }
}
