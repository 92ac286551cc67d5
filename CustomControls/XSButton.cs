/*
 * Declares a Button subclass that adds nothing and inherits all Button behavior.
 */
using System.Windows.Controls;

namespace CustomControls
{
    public class XSButton : Button
    {
    }
}
