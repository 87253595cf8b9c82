// Stand-in for the input system package (UnityEngine.InputSystem): an action and the paths of its
// bindings, such as <Keyboard>/leftShift.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public readonly IReadOnlyList<InputBinding> bindings;

        public InputAction(params string[] paths)
        {
            bindings = Array.ConvertAll(paths, path => new InputBinding { effectivePath = path });
        }
    }

    public struct InputBinding
    {
        public string effectivePath;
    }
}
