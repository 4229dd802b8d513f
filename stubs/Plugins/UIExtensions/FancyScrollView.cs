// Stand-in for FancyScrollView of Unity UI Extensions (UnityEngine.UI.Extensions): cells cloned from a prefab, placed and filled for the scroll position, and a controller that scrolls to an item.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    // Shows the data around the scroll position: a cell at position p (0..1 across the view) holds item dataIndex; the current item sits at cellOffset.
    public class FancyScrollView<TData> : MonoBehaviour
    {
        [SerializeField] private float cellInterval = 0.2f;
        [SerializeField] private float cellOffset = 0.5f;
        [SerializeField] private GameObject cellBase;

        private readonly List<FancyScrollViewCell<TData>> _cells = new List<FancyScrollViewCell<TData>>();
        private float _currentPosition;
        protected List<TData> cellData = new List<TData>();

        protected void Awake()
        {
            cellBase.SetActive(false);
        }

        // Refills every visible cell from cellData.
        protected void UpdateContents()
        {
            foreach (var cell in _cells)
                cell.DataIndex = -1;
            UpdatePosition(_currentPosition);
        }

        protected void UpdatePosition(float position)
        {
            _currentPosition = position;
            var count = Mathf.CeilToInt(1f / cellInterval) + 1;
            while (_cells.Count < count)
            {
                var go = Instantiate(cellBase, cellBase.transform.parent);
                go.SetActive(true);
                _cells.Add(go.GetComponent<FancyScrollViewCell<TData>>());
            }
            var first = position - cellOffset / cellInterval;
            var firstIndex = Mathf.CeilToInt(first);
            var firstPosition = (firstIndex - first) * cellInterval;
            for (var i = 0; i < count; i++)
            {
                var dataIndex = firstIndex + i;
                var cell = _cells[((dataIndex % count) + count) % count];
                if (dataIndex < 0 || dataIndex >= cellData.Count)
                {
                    cell.gameObject.SetActive(false);
                    continue;
                }
                cell.gameObject.SetActive(true);
                if (cell.DataIndex != dataIndex)
                {
                    cell.DataIndex = dataIndex;
                    cell.UpdateContent(cellData[dataIndex]);
                }
                cell.UpdatePosition(firstPosition + i * cellInterval);
            }
        }
    }

    public class FancyScrollViewCell<TData> : MonoBehaviour
    {
        public int DataIndex { get; set; } = -1;

        public virtual void UpdateContent(TData itemData)
        {
        }

        public virtual void UpdatePosition(float position)
        {
        }
    }

    // Scrolls the position to an item over a duration (unscaled time, eased in and out) and reports each position and the item reached.
    public class ScrollPositionController : MonoBehaviour
    {
        [Serializable] public class UpdatePositionEvent : UnityEvent<float> { }
        [Serializable] public class ItemSelectedEvent : UnityEvent<int> { }

        [SerializeField] private UpdatePositionEvent onUpdatePosition = new UpdatePositionEvent();
        [SerializeField] private ItemSelectedEvent onItemSelected = new ItemSelectedEvent();
        [SerializeField] private int dataCount;

        private float _position;
        private float _from;
        private int _target = -1;
        private float _duration;
        private float _elapsed;

        public UpdatePositionEvent OnUpdatePosition
        {
            get { return onUpdatePosition; }
        }

        public ItemSelectedEvent OnItemSelected
        {
            get { return onItemSelected; }
        }

        public void SetDataCount(int count)
        {
            dataCount = count;
        }

        public void ScrollTo(int index, float duration)
        {
            _from = _position;
            _target = Mathf.Clamp(index, 0, Mathf.Max(dataCount - 1, 0));
            _duration = duration;
            _elapsed = 0f;
            if (duration <= 0f)
                Step(0f);
        }

        /// <summary>
        /// Only a ScrollTo in progress moves the position in this stub. The library's controller
        /// also scrolls when the view is dragged, carries on with inertia and can snap to the
        /// nearest item; none of that happens here.
        /// </summary>
        private void Update()
        {
            if (_target >= 0)
                Step(Time.unscaledDeltaTime);
        }

        private void Step(float deltaTime)
        {
            _elapsed += deltaTime;
            var t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
            t = t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            _position = _from + (_target - _from) * t;
            onUpdatePosition.Invoke(_position);
            if (t >= 1f)
            {
                var reached = _target;
                _target = -1;
                onItemSelected.Invoke(reached);
            }
        }
    }
}
