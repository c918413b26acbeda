/*
 * Supplies the message view pager's tabs, chats and contacts, and gives both the same argument
 * bundle. The contacts tab is left out when direct connect is among the disabled features.
 */
using Android.OS;
using AndroidX.Fragment.App;
using Zentevik.CareTouch.Business;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Android
{
    public class MessagesViewPagerAdapter : FragmentPagerAdapter
    {
        private readonly Bundle? _bundle;
        private readonly AuthenticationMgr _authMgr = AuthenticationMgr.Instance;

        public MessagesViewPagerAdapter(Bundle? bundle, FragmentManager fm) : base(fm, FragmentPagerAdapter.BehaviorResumeOnlyCurrentFragment)
        {
            _bundle = bundle;
        }

        public override Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0: return new ChatsFragment()
                {
                    Arguments = _bundle
                };
                case 1: return new ContactsFragment()
                {
                    Arguments = _bundle
                };
                // No fragment exists for positions past the last tab.
                default: return null;
            }
        }

        /// <summary>
        /// With DirectConnect excluded, only position 0, the chats tab, is exposed.
        /// </summary>
        public override int Count =>  _authMgr.DisabledFeatures.HasFlag(ExcludedFeatures.DirectConnect) ? 1 : 2;
    }
}
