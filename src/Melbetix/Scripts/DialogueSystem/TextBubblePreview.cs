/*
 * Edit-mode component with a static list of preview instances, an example term and page number set
 * in the inspector, and private references to a TextBubble and the preview's child objects.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Sequences;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
    [ExecuteInEditMode]
    public class TextBubblePreview : MonoBehaviour
    {
        private static List<TextBubblePreview> s_textBubblePreviews = new List<TextBubblePreview>();

        private TextBubble _textBubble;

        public string ExampleTerm = "Replace with example Term";
	    public int PageNumber = 1;
	    
	    private GameObject _editorGameObject;
	    private GameObject _background;
	    private GameObject _button;
	    private GameObject _text;
	    private GameObject _itemPreview;
	    
	    private bool startedAnimations;
    }
}
