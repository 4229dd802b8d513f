/*
 * Lays out a credits roll top to bottom from a three-level child hierarchy of divisions, titles
 * and names. SpaceOutText walks it in order and places each item a fixed distance below whichever
 * item was placed last, at any depth.
 */
using UnityEngine;
using I2.Loc;
using TMPro;

namespace Melbetix.SuperLucky.Ui
{
    public class SpaceOutCredits : MonoBehaviour
    {
        [SerializeField]
        int spacingBetweenDivisionAndTitle = 68;

        [SerializeField]
        int spacingBetweenTitleAndName = 16;

        [SerializeField]
        int spacingBetweenNameAndTitle = 68;

        [SerializeField]
        int spacingBetweenNameAndDivision = 102;

        [SerializeField]
        int spacingBetweenNameAndName = 26;

        public void SpaceOutText()
        {
            Transform previousTransform = transform;
            // Every position write uses a Vector2, so world x and z become zero and only y carries
            // the layout. The root keeps its own y as the starting point.
            transform.position = new Vector2(0, transform.position.y);
            for (int divisionIndex = 0; divisionIndex < transform.childCount; ++divisionIndex)
            {
                Transform divisionTransform = transform.GetChild(divisionIndex);
                if (previousTransform != null)
                {
                    // With the default spacings and the root at y 0: division 0 lands at -102, its
                    // first title at -170, that title's first name at -186, a second name at -212,
                    // and the next title at -280.
                    divisionTransform.position = new Vector2(0, previousTransform.position.y - spacingBetweenNameAndDivision);
                }
                previousTransform = divisionTransform;
                for (int titleIndex = 0; titleIndex < divisionTransform.childCount; ++titleIndex)
                {
                    Transform titleTransform = divisionTransform.GetChild(titleIndex);
                    if (titleIndex == 0)
                    {
                        titleTransform.position = new Vector2(0, previousTransform.position.y - spacingBetweenDivisionAndTitle);
                    }
                    else
                    {
                        // A later title is spaced from the last item placed, which is the
                        // preceding title itself when that title has no names.
                        titleTransform.position = new Vector2(0, previousTransform.position.y - spacingBetweenNameAndTitle);
                    }
                    previousTransform = titleTransform;
                    for (int nameIndex = 0; nameIndex < titleTransform.childCount; ++nameIndex)
                    {
                        Transform nameTransform = titleTransform.GetChild(nameIndex);
                        if (nameIndex == 0)
                        {
                            nameTransform.position = new Vector2(0, previousTransform.position.y - spacingBetweenTitleAndName);
                        }
                        else
                        {
                            nameTransform.position = new Vector2(0, previousTransform.position.y - spacingBetweenNameAndName);
                        }
                        previousTransform = nameTransform;
                    }
                }
            }
        }
    }
}
