/*
 * Hosts a view pager whose pages come from MessagesViewPagerAdapter, with a tab strip labelled
 * Chats and Contacts. The adapter is built in OnCreate from the fragment arguments and disposed in
 * OnDestroy, while the pager and tabs are rebuilt and disposed with each view. The title depends
 * on whether the JSON-serialized screen arguments carry an attached event, and the contacts tab
 * opens first when the user has no recent chats.
 */
using Android.OS;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;
using Newtonsoft.Json;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
  public class MessageFragment : CareTouchFragment
  {
    public MessageFragment() { }

    private MessagesViewPagerAdapter _pageAdapter;
    private ViewPager _viewPager;
    private TabLayout _tabLayout;

    private const int ChatsIndex = 0;
    private const int ContactsIndex = 1;

    public void NavigateToChatsTab()
    {
      // The page switch is passed to RunOrQueue instead of running directly, since the pager
      // exists only while a view is present.
      RunOrQueue(() => { _viewPager.SetCurrentItem(ChatsIndex, false); });
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      _pageAdapter = new MessagesViewPagerAdapter(Arguments, ChildFragmentManager);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      var rootView = inflater.Inflate(Resource.Layout.Fragment_Message, container, false);

      // The screen arguments are stored as a JSON string in the fragment's Arguments under this
      // key.
      var args = JsonConvert.DeserializeObject<TextMessagesScreenArguments>(Arguments.GetString("IntentKeys.JsonSerializedArguments"));

      if (args.AttachedEvent == null)
      {
        BaseActivity.SupportActionBar.Title = AppResx.MessageFragmentTitle;
      }
      else
      {
        BaseActivity.SupportActionBar.Title = AppResx.ConversationSelectToAttachEvent;
      }

      _viewPager = rootView.FindViewById<ViewPager>(Resource.Id.view_pager);
      _tabLayout = rootView.FindViewById<TabLayout>(Resource.Id.tab_layout);
      _viewPager.Adapter = _pageAdapter;

      _tabLayout.SetupWithViewPager(_viewPager);

      for (int i = 0; i < _pageAdapter.Count; i++)
      {
        var tab = _tabLayout.GetTabAt(i);
        // Tabs are labelled by index. Any tab beyond index 1 keeps the adapter's own title.
        switch (i)
        {
          case 0:
            tab.SetText(AppResx.ChatsFragmentTitle);
            break;
          case 1:
            tab.SetText(AppResx.ContactsFragmentTitle);
            break;
        }
      }

      // With only one page, the tab strip is hidden.
      _tabLayout.SetIsVisible(_pageAdapter.Count > 1);

      // A user with no recent chat messages starts on the contacts tab instead of the chats tab.
      if (CareTouchProvider.Instance.GetLastChatMessagesForUser().Count == 0)
      {
        _viewPager.SetCurrentItem(ContactsIndex, false);
      }

      return rootView;
    }

    public override void OnDestroyView()
    {
      Dispose(_viewPager);
      Dispose(_tabLayout);
      base.OnDestroyView();
    }

    public override void OnDestroy()
    {
      Dispose(_pageAdapter);
      base.OnDestroy();
    }
  }
}
