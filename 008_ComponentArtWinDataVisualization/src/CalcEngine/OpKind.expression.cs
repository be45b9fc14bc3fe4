/*
 * Operation kinds for expression trees, laid out in bands of one hundred. Inserting a member in
 * the middle of a band renumbers every later member of that band, and that changes any stored
 * numeric value.
 */
using System;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// Implicit values count up from the last explicit one: general kinds run 0 to 20, leaves from
    /// 100 (Name 101, Color 103), unary from 200, binary from 300 and special from 400 to Accum at
    /// 430. Dividing a value by 100 therefore gives 0 to 4, in the same order as OpCategory.
    /// </summary>
    public enum OpKind
    {
        // general
        Program,
        Statement,
        StatementList,
        Assign,
        If,
        While,
        ForEach,
        TryCatch,
        FunctionDeclarationArgumentList,
        FunctionDeclaration,
        ExpressionList,
        ArrayFromExpressionList,
        ExpressionListList,
        ConditionalExpression,
        Member,
        Index,
        Function,
        FunctionArguments,
        VariableDeclaration,
        VariableMemberDeclaration,
        DeclareArray,
 
        // leaf
        Number = 100,
        Name,
        Literal,
        Color,
    
        // unary
        Neg = 200,
        Not,
    
        // binary - misc
        Add = 300,
        Sub,
        Mul,
        Div,
        Rem,
        /// <summary>
        /// Comparisons Le through Ge take 305 to 310, and And and Or follow at 311 and 312.
        /// </summary>
        Le,
        Lt,
        Eq,
        Ne,
        Gt,
        Ge,
        And,
        Or,

        // special
        Select = 400,
        All,
        Any,
        Concat,
        Contains,
        DefaultIfEmpty,
        Distinct,
        ElementAt,
        ElementAtOrDefault,
        Except,
        Filter,
        Intersect,
        Reverse,
        SequenceEqual,
        Single,
        Skip,
        Take,
        Union,
        Random,
        /// <summary>
        /// The aggregates Count 419, Avg 420, Sum 421, MinAgg 422 and MaxAgg 423 sit in the special
        /// band, not the binary one.
        /// </summary>
        Count,
        Avg,
        Sum,
        MinAgg,
        MaxAgg,
        Span,
        First,
        Last,
        OrderDesc,
        OrderAsc,
        Sort,
        Accum,
    }
}
