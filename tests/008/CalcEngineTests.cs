/*
 * Runs calc-engine scripts through Run, which evaluates a script in the given context or in a
 * fresh one, and checks the values, errors and positions it returns. Script numbers come back as
 * doubles, so even integer results are compared as 5.0. A context maps names to host objects such
 * as DataViews, arrays and script libraries, and registering a custom operator type adds methods
 * such as Median, Anova or moving averages that are called with dot syntax. Sales builds the
 * four-row table used by the filter, group and median tests, and CalcProgram is used directly to
 * read parse errors without evaluating anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ComponentArt.Win.DataVisualization.CalcEngine;
using ComponentArt.Win.DataVisualization.CalcExtensions.Financial;
using ComponentArt.Win.DataVisualization.Common;
using Xunit;

namespace Tests.P008
{
    // Part 008's calc engine: scripts parsed by Parser and run by ExpressionEvaluator.
    public class CalcEngineTests
    {
        static object Run(string script, ExpressionEvaluationContext context = null)
        {
            return new ExpressionEvaluator().Evaluate(script, context ?? new ExpressionEvaluationContext(null));
        }

        static DataView Sales()
        {
            var table = new DataTable();
            table.Columns.Add("Region", typeof(string));
            table.Columns.Add("Sales", typeof(double));
            table.Rows.Add("East", 10.0);
            table.Rows.Add("West", 5.0);
            table.Rows.Add("East", 7.0);
            table.Rows.Add("North", 2.0);
            // Two East rows (10 and 7), one West (5) and one North (2): East sums to 17, and the
            // median of 2, 5, 7 and 10 is (5 + 7) / 2 = 6.
            return table.DefaultView;
        }

        [Fact]
        public void OperatorsFollowTheirPrecedence()
        {
            // Multiplication and division bind first: 2 * 3 = 6 and 4 / 2 = 2, so 1 + 6 - 2 = 5.
            Assert.Equal(5.0, Run("1 + 2 * 3 - 4 / 2"));
            Assert.Equal(9.0, Run("(1 + 2) * 3"));
            // % ranks with *: -2 * 3 = -6, 10 % 4 = 2, and -6 + 2 = -4.
            Assert.Equal(-4.0, Run("-2 * 3 + 10 % 4"));
            // && binds tighter than ||: (3 < 4) && true is true, and true || false stays true.
            Assert.Equal(true, Run("1 + 2 < 4 && !(3 == 4) || 1 > 2"));
            // Evaluated left to right: 'a' + 1 is "a1", then + 2 gives "a12"; the numbers are not
            // added together first.
            Assert.Equal("a12", Run("'a' + 1 + 2"));
        }

        [Fact]
        public void DeclaredVariablesHoldValuesMembersAndArrays()
        {
            Assert.Equal(6.0, Run("var x, y; x = 2; y = x * 3; y"));
            // A dotted name can be declared and given a value in one statement.
            Assert.Equal(5.0, Run("var p.q = 4; p.q + 1"));
            // a[5] is never assigned, yet a[2] + a[5] gives 7, so the unassigned element adds
            // nothing here.
            Assert.Equal(7.0, Run("var a[]; a[2] = 7; a[2] + a[5]"));
            // Array literals can be indexed directly, counting from zero.
            Assert.Equal(3.0, Run("[1, 3, 5][1]"));
        }

        [Fact]
        public void FunctionsDeclaredInAScriptOrALibraryAreCalled()
        {
            // A function's value is the value of its last expression: 3 * 4 + 1 * 2 = 14.
            Assert.Equal(14.0, Run("function area(w, h) { w * h } area(3, 4) + area(1, 2)"));

            var context = new ExpressionEvaluationContext(null);
            // The library's Source declares functions that scripts reach as members of the name it
            // is stored under: inc(twice(5)) = 11.
            context["lib"] = new CalcLibrary { Source = "function twice(x) { 2 * x }; function inc(x) { x + 1 }" };
            Assert.Equal(11.0, Run("lib.inc(lib.twice(5))", context));
        }

        [Fact]
        public void ALibraryFunctionItDoesNotHoldIsAnError()
        {
            var context = new ExpressionEvaluationContext(null);
            context["lib"] = new CalcLibrary { Source = "function twice(x) { 2 * x }" };
            // Calling a function the library does not declare fails with the function's name in
            // the message.
            var ex = Assert.Throws<ExpressionEvaluatorException>(() => Run("lib.thrice(5)", context));
            Assert.Contains("Cannot find method 'thrice'", ex.Message);
        }

        [Fact]
        public void AStaticMemberTheTypeDoesNotHaveIsAnError()
        {
            // A dotted name can resolve to a static .NET member through the full type name.
            Assert.Equal(Math.PI, Run("System.Math.PI"));
            var ex = Assert.Throws<ExpressionEvaluatorException>(() => Run("System.Math.Tau"));
            Assert.Contains("Invalid property 'Tau' for type 'Math'", ex.Message);
        }

        [Fact]
        public void StatementsBranchAndLoop()
        {
            string script =
                "var total = 0; var big = 0;\n" +
                "foreach (v in [4, 1, 6]) {\n" +
                "  if (v > 3) { big = big + 1 } else total = total + v;\n" +
                "  total = total + v\n" +
                "}\n" +
                "var i = 0; while (i < 3) i = i + 1;\n" +
                "var r; if (big == 2) r = total * 10 + i; else r = 0; r";
            // The foreach gives big = 2 (for 4 and 6). Total adds each value once more, plus 1
            // again from the else branch: 4 + 1 + 1 + 6 = 12. The while loop leaves i at 3, so r =
            // 12 * 10 + 3 = 123.
            Assert.Equal(123.0, Run(script));
            // The conditional nests to the right: n == 1 ? 'one' : (n == 2 ? 'two' : 'many').
            Assert.Equal("two", Run("var n = 2; n == 1 ? 'one' : n == 2 ? 'two' : 'many'"));
            Assert.Equal("many", Run("var n = 7; n == 1 ? 'one' : n == 2 ? 'two' : 'many'"));
        }

        [Fact]
        public void TryCatchHandsTheErrorMessageToTheCatchBlock()
        {
            // The catch variable receives the error's message as text, which the script returns
            // through m.
            var message = (string)Run("var m; try { nosuch(1) } catch (e) { m = e } m");
            Assert.Contains("Cannot find method 'nosuch'", message);
        }

        [Fact]
        public void CatchAroundAFailingScriptFunctionRunsInTheCallersScope()
        {
            // The error raised inside f is caught by the caller's try, and m = 1 updates the
            // caller's variable, so m reads 1 afterwards.
            Assert.Equal(1.0, Run("var m=0; function f(x){nosuch(x)} try{f(1)} catch(e){m=1} m"));
        }

        [Fact]
        public void CatchAfterAThrowInAForeachBodyLeavesTheLoopScope()
        {
            // A name found nowhere evaluates to its unresolved name, not to a value.
            Assert.IsType<ExpressionValueName>(Run("try { foreach (v in [1,2]) { nosuch(v) } } catch(e) {} v"));
        }

        [Fact]
        public void FilterAndGroupComputeRunOverATable()
        {
            var context = new ExpressionEvaluationContext(null);
            context["sales"] = Sales();

            // Filter keeps the rows with Sales above 6 (10 and 7); Count returns an int, not a
            // double.
            Assert.Equal(2, Run("sales.Filter(Sales > 6).Count()", context));

            // Grouping gives one DynamicInstance per region, holding its key. A named aggregate is
            // stored under its name, so total holds the sum; an unnamed one is stored under its
            // argument's column, so Sales holds the count, 2 for East.
            var groups = ((IEnumerable)Run("sales.Group(Region) Compute(total = sum(Sales), count(Sales))", context))
                .Cast<DynamicInstance>().ToDictionary(g => (string)g["Region"]);
            Assert.Equal(new[] { "East", "West", "North" }, groups.Keys.ToArray());
            Assert.Equal(17.0, groups["East"]["total"]);
            Assert.Equal(2.0, groups["East"]["Sales"]);
            Assert.Equal(1.0, groups["North"]["Sales"]);
        }

        [Fact]
        public void SkipWhileDropsTheLeadingMatchesAndKeepsTheRest()
        {
            // self names the current element. SkipWhile drops 1 and 2, stops at 5, and keeps the
            // final 1 even though it is below 3.
            var rest = ((IEnumerable)Run("[1, 2, 5, 1].SkipWhile(self < 3)")).Cast<object>();
            Assert.Equal(new object[] { 5.0, 1.0 }, rest.ToArray());
        }

        [Fact]
        public void GroupComputeRejectsAnUnknownAggregate()
        {
            var context = new ExpressionEvaluationContext(null);
            context["sales"] = Sales();
            // Only known aggregate names are accepted, and the error message quotes the rejected
            // name.
            var ex = Assert.Throws<ExpressionEvaluatorException>(() => Run("sales.Group(Region) Compute(total = product(Sales))", context));
            Assert.Contains("Invalid aggregation operator 'product", ex.Message);
        }

        [Fact]
        public void GroupComputeOverNoRowsGivesAnEmptyTable()
        {
            var context = new ExpressionEvaluationContext(null);
            context["sales"] = Sales();
            // The filter leaves no rows, and grouping and computing over them gives an empty
            // sequence rather than an error.
            Assert.Empty((IEnumerable)Run("sales.Filter(Sales > 100).Group(Region) Compute(total = sum(Sales))", context));
        }

        [Fact]
        public void StatisticalMedianOfAProjection()
        {
            var context = new ExpressionEvaluationContext(null);
            // Median is only available after the Statistical operator type is registered on the
            // context.
            context.RegisterCustomOperator(typeof(ComponentArt.Win.DataVisualization.CalcExtensions.Statistical.CustomOperators));
            context["sales"] = Sales();
            Assert.Equal(6.0, Run("sales.Median(Sales)", context));
        }

        [Fact]
        public void StatisticalAnovaOfTwoSeriesOfTwoValues()
        {
            var context = new ExpressionEvaluationContext(null);
            context.RegisterCustomOperator(typeof(ComponentArt.Win.DataVisualization.CalcExtensions.Statistical.CustomOperators));
            context["a"] = new[] { 1.0, 2.0 };
            context["b"] = new[] { 3.0, 5.0 };

            // Treatment SS 6.25 over 1 degree of freedom, error SS 2.5 over 2: F = 6.25 / 1.25.
            var anova = (ComponentArt.Win.DataVisualization.CalcExtensions.Statistical.Anova)Run("a.Anova(Series1 = b)", context);
            // The second series is passed as the named argument Series1, and F is compared to nine
            // decimal places.
            Assert.Equal(5.0, anova.F, 9);
        }

        [Fact]
        public void FinancialSimpleMovingAverageTakesItsPeriodByName()
        {
            var context = new ExpressionEvaluationContext(null);
            context.RegisterCustomOperator(typeof(ComponentArt.Win.DataVisualization.CalcExtensions.Financial.CustomOperators));
            var day = new DateTime(2012, 3, 1);
            context["prices"] = new[] { 10.0, 11.0, 12.0, 16.0 }
                .Select((close, i) => new StockPrice(day.AddDays(i), close, close, close, close, 100)).ToList();

            // With Period 3, the first average comes at the third record, (10 + 11 + 12) / 3 = 11,
            // and the next is (11 + 12 + 16) / 3 = 13; each average is keyed by the date of the
            // last record in its window.
            var sma = (Dictionary<DateTime, double>)Run("prices.SimpleMovingAverage(Period = 3)", context);
            Assert.Equal(new[] { day.AddDays(2), day.AddDays(3) }, sma.Keys.ToArray());
            Assert.Equal(new[] { 11.0, 13.0 }, sma.Values.ToArray());
        }

        [Fact]
        public void FinancialRelativeStrengthIndexAveragesTheGainsAndLosses()
        {
            var context = new ExpressionEvaluationContext(null);
            context.RegisterCustomOperator(typeof(ComponentArt.Win.DataVisualization.CalcExtensions.Financial.CustomOperators));
            var day = new DateTime(2012, 3, 1);
            context["prices"] = new[] { 10.0, 12.0, 11.0, 11.0 }
                .Select((close, i) => new StockPrice(day.AddDays(i), close, close, close, close, 100)).ToList();

            // Gains 0, 2, 0 and losses 0, 0, 1 over the first three records: 100 - 100 / (1 + 2/1).
            var rsi = (Dictionary<DateTime, double>)Run("prices.RelativeStrengthIndex(Period = 3)", context);
            // The first index value is keyed by the third record's date, the first one with a full
            // period behind it.
            Assert.Equal(100.0 - 100.0 / 3.0, rsi[day.AddDays(2)], 9);
        }

        [Fact]
        public void DateLeavesAndDateFunctions()
        {
            // #...# is a date literal. EndOfMonth returns the last tick of the month, here the
            // 29th of a leap-year February.
            Assert.Equal(new DateTime(2012, 2, 29, 23, 59, 59).AddTicks(9999999), Run("EndOfMonth(#2012-02-10#)"));
            // StartOfPreviousYear returns midnight on the first day of the year before the
            // argument's year.
            Assert.Equal(new DateTime(2011, 1, 1), Run("StartOfPreviousYear(Date(2012, 6, 15))"));
            Assert.Equal(true, Run("#2012-02-10# < #2012-02-11#"));
        }

        [Fact]
        public void SyntaxErrorsGiveTheirMessageAndLocation()
        {
            var ex = Assert.Throws<ExpressionEvaluatorException>(() => Run("x = 1;\ny = (2 + ;"));
            // Position counts characters from the start of the script: "x = 1;\n" is 7 and "y = (2
            // + " is 9, so 16 is the offset of the ';' the parser could not accept. The message
            // gives the line number and marks that spot with ^.
            Assert.Equal(16, ex.Position);
            Assert.Equal("Syntax error\n[Ln 2]: y = (2 + ^;", ex.Message);

            // CalcProgram parses on assignment and exposes the first parse error as text, or null
            // when the source parses.
            Assert.Equal("Expected ')'", new CalcProgram { Source = "f(1, 2" }.Error);
            Assert.Equal("String literal not closed", new CalcProgram { Source = "a + 'open" }.Error);
            Assert.Null(new CalcProgram { Source = "if (a) { b } c" }.Error);
        }

        [Fact]
        public void ALiteralEndingInABackslashIsNotClosed()
        {
            // An open literal that ends on a backslash gives the same unclosed-literal error as
            // one that simply ends.
            Assert.Equal("String literal not closed", new CalcProgram { Source = "'abc\\" }.Error);
        }

        [Fact]
        public void ANewProgramSourceReplacesTheOldTree()
        {
            var program = new CalcProgram { Source = "1 + 1" };
            program.Source = "2 + 3";
            // Setting Source again replaces the parsed tree instead of adding to it, so only the
            // second expression remains.
            Assert.Single(program.Children);
        }
    }
}
