/*
 * Checks the text and screen-size validation rules, then ValidatableObject<T>. That class runs its
 * rules in order, keeps the first failing message as Error and raises ErrorsChanged for "Value".
 * It can validate whenever its value changes, accepts an error set by hand and resets to its
 * default with Clear.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Xunit;

namespace Tests.Rules
{
    public class ValidationRulesTests
    {
        [Theory]
        [InlineData("abc", true, true, true, true)]
        [InlineData("ab", false, true, true, true)]
        [InlineData("abcdef", true, false, true, true)]
        [InlineData("   ", false, false, true, false)]
        [InlineData("", false, false, false, false)]
        [InlineData(null, false, false, false, false)]
        [InlineData("a1c", true, true, true, false)]
        public void TextRulesCheckLengthPresenceAndPattern(string value, bool min, bool max, bool required, bool letters)
        {
            // The bounds here are at least 3 and at most 5 characters. Whitespace alone fails the
            // minimum yet passes the required check, while empty and null fail every rule, even
            // the maximum. The pattern allows only lower-case letters, so "a1c" fails.
            Assert.Equal((min, max, required, letters), (new MinLengthValidation(3).Check(value), new MaxLengthValidation(5).Check(value),
                new ValueRequiredValidation().Check(value), new RegexValidation("^[a-z]+$").Check(value)));
        }

        [Theory]
        [InlineData(ScreenResolution.Height, "600", true, "")]
        [InlineData(ScreenResolution.Width, "600", false, "Width cannot be less than 640")]
        [InlineData(ScreenResolution.Height, "479", false, "Height cannot be less than 480")]
        [InlineData(ScreenResolution.Width, "8192", true, "")]
        [InlineData(ScreenResolution.Height, "8193", false, "Height cannot be greater than 8192")]
        [InlineData(ScreenResolution.Width, "99999999999", false, "Width should be number")]
        [InlineData(ScreenResolution.Height, " ", false, "Height cannot be empty")]
        public void ScreenResolutionHasBoundsPerDimension(ScreenResolution dimension, string value, bool valid, string message)
        {
            // Width must be 640 to 8192 and height 480 to 8192, inclusive. A value too large to
            // parse is reported as not a number, and blank text as empty.
            var rule = new ScreenResolutionValidation(dimension);

            Assert.Equal((valid, message), (rule.Check(value), rule.ValidationMessage));
        }

        [Theory]
        [InlineData("", "Value is too short")]
        [InlineData("abcdefgh", "Value is too long")]
        [InlineData("abc", null)]
        public void ValidateKeepsTheFirstFailingRuleMessage(string value, string error)
        {
            var changes = new List<string>();
            // With limits of 2 and 5, "" fails only the minimum and "abcdefgh" fails only the
            // maximum, so the message always comes from the one rule that fails.
            var field = new ValidatableObject<string>(value, new IValidationRule<string>[] { new MinLengthValidation(2), new MaxLengthValidation(5) });
            field.ErrorsChanged += (sender, args) => changes.Add(args.PropertyName);

            Assert.Equal(error == null, field.Validate());
            // GetErrors returns one item whatever property name is asked for: the error, or null
            // when the value is valid. ErrorsChanged fires once, for "Value".
            Assert.Equal((error, error != null, error), (field.Error, field.HasErrors, (string)field.GetErrors("any").Cast<object>().Single()));
            Assert.Equal(new[] { "Value" }, changes);
        }

        [Fact]
        public void FailingRuleWithoutMessageLeavesTheObjectValid()
        {
            // A failing rule with an empty message does not count as an error, so the object stays
            // valid.
            var field = new ValidatableObject<string>(null, new IValidationRule<string>[] { new ValueRequiredValidation { ValidationMessage = "" } });

            Assert.True(field.Validate());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChangingTheValueValidatesOnlyWhenAsked(bool validateOnChange)
        {
            var changed = new List<string>();
            // The flag decides whether setting Value runs the rules. "a" is below the minimum of
            // 2, so it shows an error only when the flag is set.
            var field = new ValidatableObject<string>("abc", validateOnChange, new IValidationRule<string>[] { new MinLengthValidation(2) });
            field.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            field.Value = "a";

            Assert.Equal(validateOnChange, field.HasErrors);
            // The first PropertyChanged is for "Value", and the object converts implicitly to its
            // value.
            Assert.Equal("Value", changed.First());
            Assert.Equal("a", (string)field);
        }

        [Fact]
        public void WithErrorMarksInvalidAndClearResets()
        {
            var field = new ValidatableObject<string>("abc", new IValidationRule<string>[0]);

            // A hand-set error makes the object invalid even though it has no rules.
            field.WithError("Taken");
            Assert.False(field.IsValid);

            // Clear removes the error and resets the value to null, and a null object converts to
            // null.
            field.Clear();
            Assert.True(field.IsValid);
            Assert.Null(field.Error);
            Assert.Null(field.GetErrors("Value").Cast<object>().Single());
            Assert.Null(field.Value);
            Assert.Null((string)(ValidatableObject<string>)null);
        }
    }
}
