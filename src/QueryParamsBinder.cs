using System;
using System.Collections;
using System.Runtime.Serialization;
using Sherpa.SherpaBSTier;

namespace EvleVo.Data
{
    /// <summary>
    /// Lets BinaryFormatter build only the types that saved query parameters hold. A stream that
    /// names any other type fails before that type is created.
    /// </summary>
    internal class QueryParamsBinder : SerializationBinder
    {
        private static readonly Type[] mTypes = { typeof(SampleBrowserParam), typeof(MonitorBrowserParam), typeof(ArrayList),
            typeof(DateTimeParams), typeof(ElementSelect), typeof(ElementOrder), typeof(ColFilterList), typeof(ColFilter) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in mTypes)
            {
                if (type.FullName == typeName)
                {
                    return type;
                }
            }
            throw new SerializationException("Unexpected type in Query Parameters - " + typeName);
        }
    }
}
