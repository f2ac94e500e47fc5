// Stand-in for game namespaces the add-on imports but takes no type from, written from the add-on's using directives.

namespace Assets.Code.Component
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Core
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Core.Collections
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Data.Decorators
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Data.Driving
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Data.Implementation
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Data.Implementation.Controllers
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Data.Implementation.Controllers.Units
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Data.Services
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Game.Locations
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.GameDataConfig
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Gear
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Map.Generation.Row
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Party
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.Skill.SkillCalculation
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Active.Widgets
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Components
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Extensions
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.GUIText
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Inn.Presentation
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Inventory.Widgets
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Pages
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Rewards
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.RunLog.Widgets
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Services
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Shrines
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Synchronizing
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Transitions
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace Assets.Code.UI.Utility
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}

namespace IronCrown.Extensions
{
    /// <summary>
    /// Marks the namespace; the add-on imports it but uses none of its types.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}
