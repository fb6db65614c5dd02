/*
 * Declares an enum with two values, Afiliate and Login, numbered 0 and 1.
 */
namespace Raltezo.Views.WebViews;

public enum typeWebView
{
    Afiliate,
    Login
}
