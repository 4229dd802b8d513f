// The camera's depth-of-field pass; the book menu turns it on once the book is open.
using UnityEngine;

namespace Melbetix.SuperLucky.PostProcess
{
    public class PostProcessDOF : MonoBehaviour
    {
    }
}
