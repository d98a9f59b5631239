/*
 * Chooses the service-area entry page and recreates pages in a fresh state. CreateServiceEntry
 * reloads stored settings on each call: a "sub" member type gets the detail view for the current
 * user id, and any other type gets the list view.
 */
using Eonevpn.Core.Security;
using ELSAZO.App.Views;
using System;
using System.Windows.Controls;

namespace ELSAZO.App.Navigation
{
    public static class PageFactory
    {
        public static UserControl CreateServiceEntry()
        {
            var savedSetting = SecureSettings.Load();

            var id = App.State.CurrentUserId;

            if (savedSetting.MemberType == "sub")
            {
                return new ServiceDetailView(id);
            }
            else
            {
                return new ServiceView();
            }

        }

        /// <summary>
        /// Null yields null. Other page types go through Activator.CreateInstance, so they need a
        /// public parameterless constructor.
        /// </summary>
        public static UserControl ResetPage(UserControl page)
        {
            if (page == null)
                return null;

            // 상세 페이지는 같은 서비스/공지로 다시 만듭니다.
            return page switch
            {
                ServiceDetailView s => new ServiceDetailView(s.SubId),
                NoticeDetailView n => new NoticeDetailView(n.NoticeId),
                _ => (UserControl)Activator.CreateInstance(page.GetType())
            };
        }
    }
}
