/*
 * Does the desktop program's part: prints the sign-in URL for its browser window, then takes each
 * argument as a URI that the browser navigated to.
 */
using System;
using FB;

class Program
{
    static void Main(string[] args)
    {
        var auth = new FB_Auth();
        Console.WriteLine("Sign in at: " + auth.Login_FB());
        foreach (string page in args)
        {
            if (auth.Check_Login_Status(new Uri(page)))
            {
                Console.WriteLine("Signed in: " + auth.FB_email);
                auth.Add_to_Own_List(auth.FB_email);
                Console.WriteLine("Sign out at: " + auth.Logout_FB());
            }
            else
                Console.WriteLine("Not signed in: " + page);
        }
    }
}
