/*
 * Picks which document-building method to run for the act bound to the window, using the act's
 * start date, its expertise type and the sanction code of its first expertise. Any failure is
 * shown in a message box and does not escape the handler. ActToWord reads the act from grid1 and
 * an expertise from dataGrid1, so both must be bound before it runs. button3_Click reads only the
 * act and handles types 6 and 7, choosing between two methods by the same earlier date cutoff that
 * ActToWord uses.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Resources;
namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
        #region Формирование документов акта

        /// <summary>
        /// Works through three date bands, newest first, and splits each band by the sanction code
        /// of the first expertise. A nonzero code leads to methods that also take the current
        /// expertise, and zero leads to methods that take only the act. An ExpTypeId not listed in
        /// a band's switch produces nothing: type 2 is listed in none, and type 5 only in the
        /// newest band.
        /// </summary>
        private void ActToWord()
        {
            try
            {
                // The as cast gives null when the data context is not an Act; the first member
                // access on it then throws, and the catch below shows the message.
                var item = grid1.DataContext as Act;
                // With no row selected, the first row is used. An empty grid makes Items[0] throw
                // before any branch is chosen, even for types 6 and 7, which never use exp.
                var exp = dataGrid1.CurrentItem == null
                              ? (Expertise)dataGrid1.Items[0]
                              : (Expertise)dataGrid1.CurrentItem;
                // The configuration is reopened on every call; only its company key is read, to
                // decide whether предписание2020 also runs.
                var config = new ConfigFile();
                config.Open("config.xml");

                // Bands are tested newest first, so each act falls into exactly one. An act dated
                // exactly on the later cutoff takes this branch, and one dated a day earlier takes
                // the next.
                if (item.DateStarts >= Convert.ToDateTime("2019-05-01"))
                {
                    // ElementAt(0) throws when the act has no expertises, so in this band and the
                    // middle one such an act goes straight to the catch.
                    if (item.Expertises.ElementAt(0).Sanction.Kod != 0)
                    {
                        switch (item.ExpTypeId)
                        {
                            case 0:
                            case 1:
                                мээ_страхового_случая_2019(item, exp);
                                // The extra document follows the main one only for the matching
                                // company and a positive fine; a fine of zero skips it.
                                if (config["company"] == "45002" && exp.fine > decimal.Zero)
                                    предписание2020(item, exp);
                                break;
                            case 3:
                            case 4:
                            case 5:
                                экмп_2019(item, exp);
                                if (config["company"] == "45002" && exp.fine > decimal.Zero)
                                    предписание2020(item, exp);
                                break;
                            // Types 6 and 7 go to мэк_сводный in every band and for either
                            // sanction code, yet the sanction lookup above still runs first for
                            // them.
                            case 6:
                            case 7:
                                мэк_сводный(item);
                                break;
                        }
                    }
                    else
                    {
                        switch (item.ExpTypeId)
                        {
                            case 0:
                            case 1:
                                мээ_сводный_2019(item);
                                break;
                            case 3:
                            case 4:
                            case 5:
                                экмп_2019_сводный(item);
                                break;
                            case 6:
                            case 7:
                                мэк_сводный(item);
                                break;
                        }
                    }
                }
                else if (item.DateStarts >= Convert.ToDateTime("2017-05-16"))
                {
                    if (item.Expertises.ElementAt(0).Sanction.Kod != 0)
                    {
                        switch (item.ExpTypeId)
                        {
                            case 0:
                            case 1:
                                мээ_страхового_случая_230n(item, exp);
                                break;
                            case 3:
                            case 4:
                                экмп_страхового_случая_230n(item, exp);
                                break;
                            case 6:
                            case 7:
                                мэк_сводный(item);
                                break;
                        }
                    }
                    else
                    {
                        switch (item.ExpTypeId)
                        {
                            case 0:
                            case 1:
                                мээ_сводный_230n(item);
                                break;
                            case 3:
                            case 4:
                                экмп_плановый_230n(item);
                                break;
                            case 6:
                            case 7:
                                мэк_сводный(item);
                                break;
                        }
                    }
                }
                else
                {
                    // The oldest band switches on type first and reads the sanction code only for
                    // types 0 and 1, so types 3, 4, 6 and 7 here work even with an empty expertise
                    // list.
                    switch (item.ExpTypeId)
                    {
                        case 0:
                        case 1:
                            if (item.Expertises.ElementAt(0).Sanction.Kod != 0)
                                мээ_страхового_случая(item, exp);
                            else
                                мээ_сводный(item);
                            break;
                        case 3:
                        case 4:
                            экмп_плановый(item);
                            break;
                        case 6:
                        case 7:
                            мэк_сводный(item);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // For a chain where A wraps B and B wraps C, C's message is shown; if C wraps D, D
                // is not reached.
                if (exception.InnerException != null)
                {
                    if (exception.InnerException.InnerException != null)
                    {
                        MessageBox.Show(exception.InnerException.InnerException.Message);
                    }
                    else
                    {
                        MessageBox.Show(exception.InnerException.Message);
                    }
                }
                else
                {
                    MessageBox.Show(exception.Message);
                }
            }
        }

        #endregion

        #region Создание актов

        /// <summary>
        /// Unlike ActToWord, this builds the act in Excel, and only for types 6 and 7: through
        /// мэк_сводныйEx230 from 2017-05-16, through мэк_сводныйEx before. Other types do nothing.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Only the act is read here, so unlike ActToWord an empty expertise grid does not
                // stop this handler.
                var item = grid1.DataContext as Act;
                switch (item.ExpTypeId)
                {
                    case 6:
                    case 7:
                        // Only the earlier cutoff is checked, so acts from ActToWord's newest band
                        // also go to мэк_сводныйEx230.
                        if (item.DateStarts >= Convert.ToDateTime("2017-05-16"))
                            мэк_сводныйEx230(item);
                        else
                            мэк_сводныйEx(item);
                        break;
                }
            }
            catch (Exception exception)
            {
                if (exception.InnerException != null)
                {
                    if (exception.InnerException.InnerException != null)
                    {
                        MessageBox.Show(exception.InnerException.InnerException.Message);
                    }
                    else
                    {
                        MessageBox.Show(exception.InnerException.Message);
                    }
                }
                else
                {
                    MessageBox.Show(exception.Message);
                }
            }
        }
        #endregion
    }
}
