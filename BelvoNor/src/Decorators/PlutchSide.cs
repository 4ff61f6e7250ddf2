/*
 * Declares an enumeration with four side values: left, top, right and bottom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BelvoNor.Decorators
{
    public enum PlutchSide
    {
        Left, Top, Right, Bottom
    }
}
