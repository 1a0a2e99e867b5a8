/*
 * The four HTTP-style verbs Post, Get, Put and Delete as an enum.
 */
namespace Utils
{
	public enum Method
	{
		Post,
		Get,
		Put,
		Delete
	}
}
