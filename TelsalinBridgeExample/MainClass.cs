/*
 * Calls ConvertToArray with 10 and "Hello world", then prints the first two elements of its
 * result.
 */
using System;

public class MainClass
{
    public static void Main (string[] Args)
    {
        TelsalinBridgeExample obj = new TelsalinBridgeExample();
        var arr = obj.ConvertToArray(10, "Hello world");
        System.Console.WriteLine(arr[0]);
        System.Console.WriteLine(arr[1]);

    }
}
