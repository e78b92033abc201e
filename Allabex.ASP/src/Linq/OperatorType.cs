namespace Allabex.ASP.Linq
{
    /// <summary>
    /// Тип оператора.
    /// </summary>
    internal enum OperatorType
    {
        #region Operators

        /// <summary>
        /// Логическое отрицание.
        /// </summary>
        Not,

        /// <summary>
        /// Логическое 'И'.
        /// </summary>
        And,

        /// <summary>
        /// Логическое 'ИЛИ'.
        /// </summary>
        Or,

        /// <summary>
        /// Логическое исключающее 'ИЛИ'.
        /// </summary>
        Xor,

        /// <summary>
        /// Оператор 'больше или равно'.
        /// </summary>
        GreaterEqual,

        /// <summary>
        /// Оператор 'больше'.
        /// </summary>
        Greater,

        /// <summary>
        /// Оператор 'меньше или равно'.
        /// </summary>
        LessEqual,

        /// <summary>
        /// Оператор 'меньше'.
        /// </summary>
        Less,

        /// <summary>
        /// Оператор 'равно'.
        /// </summary>
        Equal,

        /// <summary>
        /// Оператор 'не равно'.
        /// </summary>
        NotEqual,

        /// <summary>
        /// Оператор 'плюс'.
        /// </summary>
        Add,

        /// <summary>
        /// Оператор 'минус'.
        /// </summary>
        Substruct,

        /// <summary>
        /// Оператор 'умножить'.
        /// </summary>
        Mult,

        /// <summary>
        /// Оператор 'разделить'.
        /// </summary>
        Div,

        #endregion
    }

    /// <summary>
    /// Kind of operand an operator expects. The explicit values keep the codes stable.
    /// </summary>
    internal enum RecommendedInputTypes
    {
        Any = 0,

        Similar = 1,

        Comparable = 2,

        Numeric = 3,

        Boolean = 4,
    }
}
