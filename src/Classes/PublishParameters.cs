using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RiMAP.Classes
{
    /// <summary>
    /// The publishParameters of a file geodatabase publish, read from
    /// Templates\FeatureService\fs_publish_parameters.json. The members set in code are named;
    /// every other key of the template is kept as it is and written back with them.
    /// </summary>
    public class PublishParameters
    {
        public string name;
        public string description;
        public string copyrightText;
        public int targetSR;

        [JsonExtensionData]
        public IDictionary<string, JToken> otherParameters;
    }

    /// <summary>
    /// Item properties of a web map, read from Templates\WebMap\*_item.json.
    /// </summary>
    public class WebMapItemDefinition
    {
        public string title;
        public string type;
        public string description;
        public string snippet;
        public string tags;
    }

    /// <summary>
    /// Item properties of a dashboard, read from Templates\Dashboard\*_item.json.
    /// </summary>
    public class DashboardItemDefinition
    {
        public string title;
        public string type;
        public string description;
        public string snippet;
        public string tags;
        public string spatialReference;
    }

    /// <summary>
    /// Item properties of the searcher app, read from Templates\SearcherApp\searcher_webapp_item.json.
    /// </summary>
    public class WebAppItemDefinition
    {
        public string title;
        public string type;
        public string description;
        public string snippet;
        public string tags;
    }
}
