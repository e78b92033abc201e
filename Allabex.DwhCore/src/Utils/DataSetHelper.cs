using System;
using System.Data;

namespace Allabex.DwhCore.Utils
{
    public class DataSetHelper
    {
        /// <summary>
        /// Устанавливает всем таблицам датасета во всех колонках свойство DateTimeMode в заданное значение
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="mode"></param>
        public static void SetDateTimeMode(DataSet dataSet, DataSetDateTime mode)
        {
            if (dataSet == null)
            {
                throw new ArgumentNullException("dataSet", "Ошибка при установке датасету свойства DateTimeMode. Не задан параметр dataSet.");
            }
            foreach (DataTable table in dataSet.Tables)
            {
                SetDateTimeMode(table, mode);
            }
        }

        /// <summary>
        /// Устанавливает для всех колонок с типом данных DateTime в таблице свойство DateTimeMode в заданное значение
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="mode"></param>
        public static void SetDateTimeMode(DataTable dataTable, DataSetDateTime mode)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable", "Ошибка при установке таблице свойства DateTimeMode. Не задан параметр dataTable.");
            }
            foreach (DataColumn column in dataTable.Columns)
            {
                if (column.DataType == typeof(DateTime))
                {
                    column.DateTimeMode = mode;
                }
            }
        }
    }
}
