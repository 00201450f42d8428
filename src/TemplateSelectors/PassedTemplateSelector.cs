/*
 * Picks one of two settable WPF data templates for a test run or a step result according to its
 * Passed flag, and leaves every other item to the base selector.
 */
using IDEA.TestRuns.DB;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Controls;

namespace TestExecutive.Explorer.TemplateSelectors
{
    class PassedTemplateSelector : DataTemplateSelector
    {
        #region Properties - Selectable Templates

        public DataTemplate PassedTemplate { get; set; }
        public DataTemplate FailedTemplate { get; set; }

        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IDEA.TestRuns.DB.ServerTestRun t)
            {
                if( !t.Passed )
                    return FailedTemplate;
                return PassedTemplate;
            }

            if (item is IDEA.TestRuns.DB.ServerStepResult sr)
            {
                if (!sr.Passed)
                    return FailedTemplate;
                return PassedTemplate;
            }

            // Items of any other type, null included, get the base DataTemplateSelector's choice.
            return base.SelectTemplate(item, container);
        }
    }

}
