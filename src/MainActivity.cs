using Android.App;
using AndroidX.AppCompat.App;

namespace ExpressDriver
{
    [Activity(Label = "@string/app_name", Theme = "@style/ExpressTheme")]
    public class MainActivity : AppCompatActivity
    {
    }
}
