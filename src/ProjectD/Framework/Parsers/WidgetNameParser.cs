using System;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Parsers
{
    /// <summary>
    /// Reads the object name of a bindable widget, "TYPE:Model.Attr" or "TYPE:Model": TYPE is a
    /// WidgetType name (e.g. LABEL, BUTTON, GRID, CELL), Model is the document name the window binds
    /// (e.g. "_CharModel", "Text") and Attr, everything after the first dot, is the attribute the
    /// document syncs (e.g. "Name", or a text ID such as "RunOutGame.FrontPosition"). Without an
    /// attribute AttrName is empty. A name without a known TYPE is not a bound widget.
    /// </summary>
    public class WidgetNameParser
    {
        public string ModelName
        {
            get; private set;
        }

        public WidgetType WidgetType
        {
            get; private set;
        }

        public string AttrName
        {
            get; private set;
        }

        public bool TryParse(string gameObjectName)
        {
            int typeEnd = gameObjectName.IndexOf(':');
            if (typeEnd < 0)
                return false;

            string typeName = gameObjectName.Substring(0, typeEnd);
            if (!Enum.IsDefined(typeof(WidgetType), typeName))
                return false;

            string docPath = gameObjectName.Substring(typeEnd + 1);
            int modelEnd = docPath.IndexOf('.');

            WidgetType = (WidgetType)Enum.Parse(typeof(WidgetType), typeName);
            ModelName = (modelEnd < 0) ? docPath : docPath.Substring(0, modelEnd);
            AttrName = (modelEnd < 0) ? string.Empty : docPath.Substring(modelEnd + 1);
            return true;
        }
    }
}
