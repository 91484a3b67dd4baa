/*
 * Seven empty subclasses of ExpandableObjectConverter. Each adds nothing, so each acts exactly
 * like the base class and lets a property grid expand an object into its properties.
 */
using System.ComponentModel;

namespace LorneZo.SimpleGarvaren
{
    public class TipsStatusConverter : ExpandableObjectConverter
    {
    }

    public class LineStatusCollectionConverter : ExpandableObjectConverter
    {
    }

    public class PrintControllerCollectionConverter : ExpandableObjectConverter
    {
    }

    public class PrintControllerConverter : ExpandableObjectConverter
    {
    }

    public class ImagerStatusConverter : ExpandableObjectConverter
    {
    }

    public class StatusConverter : ExpandableObjectConverter
    {
    }

    public class JobStatusConverter : ExpandableObjectConverter
    {
    }
}
