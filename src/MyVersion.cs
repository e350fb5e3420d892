public class MyVersion {
    public const string VERSION = "1.00A56";

    public MyVersion() {

    }
}
