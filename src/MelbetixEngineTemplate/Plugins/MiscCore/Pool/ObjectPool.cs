using System;
using System.Collections.Generic;

namespace Melbetix.Core.Pool
{
    public class ObjectPool<T>
    {
        private Stack<T> _availableObjects;
        
        private int _growSize;
        
        private Func<T> _createFunc;
        
        private Action<T> _resetFunc;
        
        public ObjectPool(Func<T> createFunction, Action<T> resetFunction, int initialSize, int growSize)
        {
            // determine if we have an object creation function
            if (createFunction == null)
            {
                throw new ArgumentNullException("No creation func specified on ObjectPool");
            }
            
            // validate growSize
            if (growSize <= 0)
            {
                throw new ArgumentOutOfRangeException("ObjectPool grow size must be > 0.");
            }
                        
            // create stack
            _availableObjects = new Stack<T>();
            
            // create members variables
            _growSize = growSize;
            _createFunc = createFunction;
            _resetFunc = resetFunction;
            
            // prefill with initial size
            CreateObjects(initialSize);
        }
        
        /// <summary>
        /// Gets the next available free object.  Grows the size of the pool if need be.
        /// </summary>
        /// <returns>The free object.</returns>
        public T GetObject()
        {
            lock (_availableObjects)
            {
                if (_availableObjects.Count <= 0)
                {
                	CreateObjects(_growSize);	
                }
                
                T pooledObject = _availableObjects.Pop();

                return pooledObject != null ? pooledObject : _createFunc();
            }
        }
        
        /// <summary>
        /// Resets an object and returns it to the pool of available objects.
        /// </summary>
        /// <param name="obj">Object to release.</param>
        public void ReleaseObject(T obj)
        {
            if (obj == null)
            {
                return;
            }
            
            if (_resetFunc != null)
            {
                _resetFunc(obj);
            }
            
            lock (_availableObjects)
            {
                _availableObjects.Push(obj);
            }
        }
        
        public void Shutdown(Action<T> shutdownFunction)
        {
            if (shutdownFunction != null)
            {
                lock (_availableObjects)
                {
                    while (_availableObjects.Count > 0)
                    {
                        T obj = _availableObjects.Pop();
                        
                        shutdownFunction(obj);
                    }
                }
            }
        }

        private void CreateObjects(int num)
        {
            for (int i = 0; i < num; i++)
            {
                _availableObjects.Push(_createFunc());
            }
        }
    }
}
