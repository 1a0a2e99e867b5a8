/*
 * Declares a two-argument callback delegate and a none/optional/required value kind for options.
 */
namespace NDesk.Options
{
	public delegate void OptionAction<TKey, TValue>(TKey key, TValue value);

	public enum OptionValueType
	{
		None,
		Optional,
		Required,
	}
}
