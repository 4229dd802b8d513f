/*
 * Builds a horizontal bar of action prompts, one cell per input control, cloned from a hidden
 * template cell. SetActions replaces all the cells and then calls RefreshActions. RefreshActions
 * can also be called alone to redraw the same actions for keyboard or gamepad; it lays the cells
 * out leftward and resizes the bar to fit.
 */
using InControl;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Records;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melbetix.SuperLucky.UI
{
    public class UIActionBar : MonoBehaviour
    {
        struct Item
        {
            public IInputControl Source;
            public UIActionBarCell Cell;
        }

        List<Item> _actions = new List<Item>();

        [SerializeField]
        UIActionBarCell _actionBarCell;

        [SerializeField]
        float _cellPadding = 0f;

        RectTransform _rectTransform;
        
        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        // Use this for initialization
        void Start()
        {
            _actionBarCell.gameObject.SetActive(false); 
        }

        public void SetActions(IInputControl[] actions, bool gamepad)
        {
            // Cells are placed at ever more negative x, so reversing the array leaves the first
            // given action leftmost.
            actions = actions.Reverse().ToArray();
            _actions.ForEach(x => Destroy(x.Cell.gameObject));
            _actions.Clear();

            for (int i = 0; i < actions.Length; i++)
            {
                Item item = new Item();
                item.Source = actions[i];
                item.Cell = Instantiate(_actionBarCell, transform);
                item.Cell.gameObject.SetActive(true);
                _actions.Add(item);
            }

            RefreshActions(gamepad);
        }

        public void RefreshActions(bool gamepad)
        {
            float offsetX = 0.0f;
            foreach (var action in _actions)
            {
                action.Cell.gameObject.SetActive(true);
                offsetX -= _cellPadding;

                action.Cell.SetData(offsetX, action.Source.LocTerm, action.Source.GetActiveBindingMetaDatas(gamepad), gamepad);
                
                // Width is read after SetData, which rebuilds the cell's layout, so it includes
                // the icons just created.
                offsetX -= action.Cell.Width;
            }
            offsetX -= _cellPadding;
            // With padding 10 and cell widths 50 and 30, the cells get offsets -10 and -70 and the
            // bar width becomes 110.
            _rectTransform.sizeDelta = new Vector2(Mathf.Abs(offsetX), _rectTransform.sizeDelta.y);
        }
    }
}
