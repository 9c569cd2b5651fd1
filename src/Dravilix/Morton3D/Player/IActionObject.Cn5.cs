using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Dravilix.Morton3D.Player
{
    public partial interface IActionObject
    {
    }
}
