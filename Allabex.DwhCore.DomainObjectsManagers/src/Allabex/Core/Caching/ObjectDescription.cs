using System;
using System.Collections.Generic;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Описание объекта в кэше: его идентификатор и атрибуты, по которым объект ищут
    /// (ключ, дата помещения в кэш...)
    /// </summary>
    [Serializable]
    public class ObjectDescription
    {
        private readonly Guid objectId;
        private readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

        public ObjectDescription(Guid objectId)
        {
            this.objectId = objectId;
        }

        /// <summary>
        /// Идентификатор объекта; объект с тем же идентификатором заменяет прежний
        /// </summary>
        public Guid ObjectId
        {
            get { return objectId; }
        }

        /// <summary>
        /// Атрибуты объекта
        /// </summary>
        public Dictionary<string, object> Attributes
        {
            get { return attributes; }
        }
    }
}
