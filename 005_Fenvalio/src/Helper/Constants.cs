/*
 * Holds the app-wide zoom step factor, 1.2.
 */
namespace Fenvalio.Helper;

public static class Constants
{
    public static double ZoomFactor => 1.2;
}
