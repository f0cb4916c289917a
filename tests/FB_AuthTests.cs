using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FB;
using Graph;
using Microsoft.Win32;
using Xunit;

public class FB_AuthTests
{
    const string Success = "https://www.facebook.com/connect/login_success.html";
    static readonly GraphServer Graph;

    static FB_AuthTests()
    {
        // Port 0 lets the system choose a free port, and the listener is stopped at once so that
        // GraphServer can bind the same port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_URL", prefix);
        Graph = new GraphServer(prefix, new[] { "T1=ann@example.com", "T2=bob@example.com" });
    }

    [Fact]
    public void Login_FB_gives_the_token_dialog_url()
    {
        Uri login = new FB_Auth().Login_FB();
        Assert.Equal("https://www.facebook.com/dialog/oauth", login.GetLeftPart(UriPartial.Path));
        string query = login.Query;
        Assert.Contains("client_id=YOUR_APP_ID", query);
        Assert.Contains("redirect_uri=" + Uri.EscapeDataString(Success), query);
        Assert.Contains("response_type=token", query);
        Assert.Contains("display=popup", query);
        Assert.Contains("scope=email", query);
    }

    [Fact]
    public void Success_page_signs_in_and_sign_out_carries_the_token()
    {
        var auth = new FB_Auth();
        Assert.True(auth.Check_Login_Status(new Uri(Success + "#access_token=T2&expires_in=60")));
        Assert.Equal("bob@example.com", auth.FB_email);
        string logout = auth.Logout_FB().AbsoluteUri;
        Assert.StartsWith("https://www.facebook.com/logout.php?", logout);
        Assert.Contains("access_token=T2", logout);
        Assert.Contains("next=" + Uri.EscapeDataString(Success), logout);
    }

    [Fact]
    public void Other_pages_and_a_fragment_without_ampersand_do_not_sign_in()
    {
        var auth = new FB_Auth();
        int requests = Graph.Requests;
        Assert.False(auth.Check_Login_Status(auth.Login_FB()));
        // T1 is a known token, but this fragment has no ampersand after it, and the test expects
        // that to fail to sign in.
        Assert.False(auth.Check_Login_Status(new Uri(Success + "#access_token=T1")));
        Assert.Equal("", auth.FB_email);
        Assert.Equal(requests, Graph.Requests);
    }

    [Fact]
    public void Owner_list_keeps_each_owner_once_in_order()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Mono keeps its registry under MONO_REGISTRY_PATH, so the Owner value is written into
        // this new folder, and the values.xml check at the end confirms it.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
        var auth = new FB_Auth();
        auth.Add_to_Own_List("ann@example.com");
        auth.Add_to_Own_List("bob@example.com");
        // The second add of ann must leave just two owners, in the order they were first added.
        auth.Add_to_Own_List("ann@example.com");
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\NORRANO\\AppCenter\\ApInfo\\CloudStation_Server\\HOMECLOUD"))
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, (string[])key.GetValue("Owner"));
        Assert.StartsWith(folder, Directory.GetFiles(folder, "values.xml", SearchOption.AllDirectories)[0]);
    }
}
