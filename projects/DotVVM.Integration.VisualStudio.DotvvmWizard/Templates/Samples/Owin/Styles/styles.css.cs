using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.Styles
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class styles_css : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("Styles", "styles.css");
            Write(@"html, body {
    font-family: Trebuchet MS;
    height: 100%;
    margin: 0;
}

h1 {
    display: inline-block;
    margin: 0;
    font-size: 22px;
}

.page-body {
    display: block;
    position: relative;
    width: 100%;
}

.page-top-left {
    float: left;
    display: inline-block;
}

.page-top {
    border-bottom: 1px solid #3176bb;
    padding: 10px;
    text-align: right;
    margin-bottom: 20px;
}

.student-image {
    background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAIAAAACACAYAAADDPmHLAAAUAUlEQVR4Xu2deXwURdrHn6qeK8dkcsoRIEEg3JcQIpAZEgi3gsomghcGvMF1UReX9UVfXX15d33Fg0VE8XyVF8PlhSCXk0l4ATXgghAFJFwJxJyTyTFHd9V+ekKSmWQmmTCT6R6m68+Z6nqe+j3ffrq6qrsagVSCWgEU1L2XOg8SAEEOgQSABECQKxDk3ZcygARAkCsQ5N2XMoAEQJArEOTdlzKABECQKxDk3ZcygARAkCsQ5N2XMoAEQJArEOTdlzKABECQKxDk3ZcygARAkCsQ5N2XMoAEQJArEOTdlzKABECQKxDk3ZcygARAkCsQ5N2XMoAEQHAqMHPmTGVDQ8NglkW0qur3whMnTliDUYmgyQDjx4+PVigUkyilOgBIBUAjAUB+Neh88H+iFPIBsIFhaK5er68OBiCuWwDGjBkTqlardSwLGZTSyQwDfMCxh0ElCMFRANhPKd1rs9nyDh482ODhsQFV7XoCAKWlpY0kBGYQQqcBkAkYY6UvokEIMWOMDiCEdhNCduXl5R3zRbtiaCOgAUhNTY3CGE8DwDMJ4aZjjLv7SdTLlJJdGOOdCKE9gXy5CDgAtFrtCAA8GyE6mxB6M8aY8VPQXZohhLAA+CDGdAfGeIder/9ZSH86a1v0AIwZM0YeFhaWDoDnANBbAaBPZzvp5/pFlJKvGYb50mQy5RYUFNj8bL9T5kQJAD+ACw1VzwLg7qAUZmGMNZ3qlUgqE0KqMWZ2IES3IoR26vV6s0hca3ZDNADwZ3poaMQshOgCQrhbMMZhYhPLG38IIbUIwVeUMhtlMtil1+tZb9rz1bGCA5CSkhKhVIYsB6APAsANvuqYmNshhFxBCL/DMOgVvV5fK6SvggMwefLkBJbl3gGAaUIK4W/blMI3CNFHDAbDRX/bdrQnOABNzuh0utEAeAkh3PzrLf039ZG/DGCMN1JK1oplLkE0ADSJNHHiRHVPherBOsIurKUwHCDg9zGiAJAHQD/CGOcInfJbZxvRAcA7aJ0/bywQ/EMxy158oqr6k2qOzAWAIUKmys7aJoT7GSFmo1zObNy/f//5zh7vr/qiBoAXgcNM35BNm87xE0AY4/mEkCyEcD9/CdQZO4TAaYzpZxjjzwJlQihgAHAMRGpq+hiESBYPA8PgxM4EqQvqFgHQzwAgx2Aw8AtIAVUCEoAmhVNT027BmH4lpOIYo5l6vX6XkD54Y1sCwBv1+PVlCQAvFXRxeNMg0HEM4MqKJxmAEmIJCw0pj4zU4NBQlQohqhw+ZBD56djJEJuNRazFbGHkmEMMsgLHmFliNTeYObbebKFmsyWxoyVlCQDfx7/5LuBaAOBX5+K7xZ1L6p+o+e3cpZgrZeWYZblmL4cOHgDZd8+Dp//jv916PqhfL3jj+YfARjnrkr/808ZRUlFlbLCY6upvbL36KAEgEgAYhinvn9hLERcXq37umcdRzuc7YcNH/NispchkDKxb/QIYa2rdAiBjGFjz4sPQr08P+4FzHngRzJbGBb2wECWJCg+9VFxepaK0cdpaAkBgABAiW/vf2KfhwqXLmiiNBt558yWIUIfDxi1ftwFg8X2ZcHfmHDjyrxNuAXh84S1wa0ZKc68cAeB/jIvRQESYijQ02C6UlFX2xBjNlQaBPobA0zHAkgcX31thNH5YcqXM/qzf355dBhNvvsnuTWsA0lJTYOXyJYAQcgvA/X+YAnfNTXPqTWsAVjyWCTlf58FvF65A99iIBhmWLdi4ZfsXPpbAb80F9F3Ap++9sW79R9se4dXqm9gb3lvzX83COQIwI0MHTy1dBAzT+PBQ6wwQExUBS++7BSaOHdxGeEcA7r19Mtx7Rzo8+uxaOwB8mTt13GNPrXxlnd8i5mNDAQ3AYf221X9+7o1lvCYLF9wBC++6vVmeHd/q4cDhH2HOzKlwczL/QHBLOVF4Gl5f9yH0ju8BYwfHQ9r44aCQy1xK+/jzb0PPbjFw65RxMGxggr2OIwDLHrjtvtvvW/a/Po6L35oLaABsZSdeWPDwyud+L6+AF//6BKSOH9tJ4Siw1Z2fpm8CQKVUwOa3ls/QDJj6bScNi6Z6QALAGs/NBopvJ6xF9em2XXd/8MkWePXlFTB6RGfXi7wDIGVUErz05D0rKcaJgGCLqrc24GYEAw4AtubCHMKRzzHGiHDUamWtigeW/hWeeHQhJN80ovnMKi0rh6++2QeXSkohLjYaZk9Lg8SEXq3OPNcA8Nf3XfoCqKyugd49b4BbpyQDP05oKk0ZYNXyhTB6eH8LBlASQihGstmqxNSdojm9PXAk8AAwXtwLQKc49u3c+UtQVlEFyTfxjw8AlFz5HR7500qoratvrsbPAbz60goYPnSgw6FtATh64iw8+8rHwHItk0fq8BB4+6Ul9ltAvixf9QEkj0yCzFkTnSSmiO4M6TNplge6i6ZKAAJw/jAAGteegrkHvoey8ioYOWwg3BAXY69aXlEJNhsLg5IcV5LbAvDLmUugVMohNioCKKVQWlENxwqL7APB8TcNaj9wFPJViTqtaKLrgSMBCEDbDOBBP91UubYxgDt7FOCbkATd7Gv3x/9HBhwAVuOFDzHAQt9I5VsAAOBdVYLuId/45p9WAg4Arvr8MxQh9ys5ndLN5wAsUyXoXu+UCwJXDjgAbDUXtIiCwTe6+RYAjMg4RZ+0H3zjm39aCTgAKKUyW/WFYoyRD14i8SEAhBYrE3V9EELEP6HzjZWAA4DvNme8+BwF+oL3EvgOAAToL8oE7d+998m/LYgTgDvnrQGKl/JSIKD/Kc/Z4hRsSi+GECP3PUV4mHdy+QyAo0pr7Xg0YJbFO3/8f7ToALBkZc1DQLc4SoEwTZdv2qJ3/I2aLsfZiPU1IJCJMVJcm3TeAcABqZER9LlFbnsyoldGxbX5IOxRogPAlpn5JUXA7wPgUNAHipycRa6kYsuO3wIKzTU+GewdAIBpkqr3pNPChtA766IDwDpvXhG0etafo/BjyObNye66aq04Y8QyRctkvceaeAMA+k6VoJ3ssSmRVhQdAA1Z8yoYwNFOenHklGLrVsdJfKe/2bIT60Chtj8Y4q6QIyeAGNu+iU1tLesFTccitQpgcOMzge4KQrBA2Ue3SaRx9dgt0QFgyZp3GUHrzZ7ISUXO1qHuekWrjkZaqaaSYWRu+8P9fBp4CDwqw+IB3RjnviolZcq6uF5o6NCA31xSdABYs+adAMBOC/uEQp5q82Z+g0e3xVZeeATJw0a7TwEEuEM/ATlzoX0GEmMADe/d/jvJCP5H1Uf3Z49gEnkl8QGQmbkHEGQ464Y2KXJyFrSnJS07PptTaL7uSG9aUQX0fAmQSiOA2QJAbEAVMkAaFdCeUYA0Ie02YV/3l6GBgT74a77cdSSYv/+3ZmW9C0AfcLRLAf1DmZPzTEe+dH4weC2DwOtj8CdaAGxZWSsp0BdbZYClipyctR0BYC47uU6mCG93MOjcRucBQIjOV/aZ5PzGSUeOifh/MV4CHgIE61tlgD8oc3K2dqSjJ4NBrwC4jgZ/os0A9ZmZ8QpMnQZzjJX7Hm3f/ntHAPD/m4tyf5RpEsYA48m+0J5nAA6ohWmoelM16LblnvgRKHVElwG8Fa72zLdFGDE9UHgPmVyl7mAbWc8AoDZrCVd/qZpQ+kPEyOz7vfVRTMdflwDI5CGJlLCEMiFmhSY+1L3gHQNAGmqPcPW/JyKMogkiH0kAiAlfF77wGYAHwP4XBSCctVoRmxTp2u32ASB15XrWatRiaNyQWgJA5MHn3av5dfc5hUrV+A7X1cKx5lqsSQyTy1WtMp5rAFiO1JHa4pOYsM7rD5j5JHzEPfcGgAweu3jdXAJMJlM6wzDrVQpmAGcqAa62hD/9m4Xgd3WXqSIBh8Y6iNMWAJYlwNWXA8PVNddDjBxksYNBFjsEGiy2U1ZCFkdHROR7rLKIKwY0AKtXr46uMhqfDQ8NXTBixOiIGTOmtmwwTVhgay61AYFSAojyezcCUETBVtNyc4EoB4i27OHcFHh53BBATMsjBzt27Kg9drywxmKu/VSlUq1asWJFlYhj3K5rAQfA+vXrNaa6ugcohx7RRKr7yWSNC0A1NSZu8aL7mfDwcOcOuwGhaYzAVhe1Echd4PmKxhoTfPzxx1x4eLh9XMCyLDWZTKcR0LfDwsLef/jhh42BBENAAMAHnRCUZbVaHgsLD+M3jHR5k19fV1e9ZMljrgd8rkCgAI4AtBf4pqC++eabRnWExuX3CwghpL6u/idVqGqtnGG2ZWdni/7LY6IGYMOGDQlWq/UThVLFfwCqw5kdPr0PHzbMmpyc7P4RMR4EUzFwpmIAjrMDwKd3WewgaJ3qW5/JBw8etBb+8quC32Wko0IpJVaLNV+plN+zaNEiQXcEb8/XjnvSUU+74H/+Y1AIye5GiCweOWrUqNGjG7d98aRUVVVanvjjH5VNu4G4PYYHoewscNYqUPQc7XSNd3UMv9PYP9eutWo0Go+fPzxSUADHjx8rAID35HL5xr1794ru8iAmALBWm54OwC6mFO5w3J9vyJChkDwu2b6/j0eFgjE7e2H7n5mhBMwvvwzV505Ct7c+AKRQtdv0hg3vGxkZ4/Gnaw4dOgS/FBY6ttmAEPDrGe/n5ubyD7g2jkQFLh4q2rVepqampwCQdzG2bw/vsvTvPwAmpk70CAKr1UqnTs0gN/bt63oqmA/+qpeB+ddxKD5ZCKqUYe1CcOrUKS7XkMfIZK63kXF0mH+jOD8/H347c8ataBwHRxHCD+bnf8dnB0GL4ABotemzESLbAKDD1JqYmAhana55s6f2lKuoqKh9+qknW90S8OddS/D543kA+KJKGX4VgrbfmnzttdfrIqOiOvyGEcdxkJubCxfOd7ztzNWPUc41GAy7hSRAUADS0tISWZY7jjFuGyg3qsTHx0P65MngydkYHR1VO3fOnOa2+bOz+js9hL39VnMmaQIA5HJQrVkD3SZMcMoymzdvMdXW1ak7ChLLsrB/3z4oKSnpqGrz/4QQo0IhH7p///5ijw/ycUVBAdDpJr0HAC6f92+vn926dYMpGRmgULSfNOrr68mdWZkoNjYW8cEvr6wEs9kCii+/gKjv9tsDbQdALgf8/POAxiZDiEoFMdFR9v9KS0vptu2fU5VK1e4diM1mg717dkNpqUcr1q26Rt82GAyP+jiuHjcnGAD8twFDQkJLO3P2O/YqNjYGpk6bBkpl+4M3Y43R+MTjj2vKK6vAbG75bF/YqlWgLiu1A4DvugvQfS1bDjRB8Poba4yRka7v+Zt84dvcvXs3VFZc24tB/LcF1erw7jt37hTktTLBANDpdHcBoE89RtVFRU1kJEyfPh1CQ92v+PJnfo8ePYuHDR8W79hE5NNPgYpwdgBQSgrgF5yfQjtS8OOlysqq1rtKOXlRX18H3+76FoxG7+7uKEWZeXl6p9fhvNGlM8cKBoBWq92JEJ7RGWdd1Q1Xq+0QqNXuL9NGo9E697bbkEwmk/NtoPp6uOHZFc2XABQSAnjLVoCrO4larVbL1199hSMiIuz1XRWTqQZ27dwFdXUti0bX2hdK4cu8vFz+u0h+L4IAkJaW1p0Qyg98Opzd80QRPgNMnTYdoqLcLPvbN4mqOjt/ftaNfHuKHTsget8ee9NNg0D8j1cAjWjcZi5n0/+di46JdfspmurqKvuZ39DQ4Il7ntSxYYx66vX6ck8q+7KOIABotZOWIQSrfdkRpVIJ06ZPg5gYx+XeFgv8KH1g0oDivv36x4e//DcIv3rNbgIA3TkfcHY2nDn168WzRed6u5t5Li8rgz179oDF4utLNl1qMBg6fPLZl5rZs6GvG/SkvYkTJx1hGHD/Fo8njbioI5fLISMjA7p17+6yhYqKclPWnfPVscv+BHLc2PXm28ABA4B7dTX9fPv2+ujoaJf3/FcuX4Z9+/YBP+r3faGHDQbDzb5vt/0W/Q5AWlraMELo8a7qKD8/kJ6eDvG9XI/fuMqKCwsPH2r+BH0zABjDjsWLz4ZGaOyXidbl4sWLkKvX88u/XeU6EMINzM/PP9VlBlw07HcAtNpJf0cIuvTRaj5963Q6SOzbt02XzeYGOjfPgOKuBrIJgHK1Ggruz6YKhaKNJmfPFkF+ngEI6ertf+hLBoNh5XULQGZmJlNaWnoeADndknVFh/mJnAkTJsCApKQ2zdcXFcFDv5x0ugR8cdvtENGv7fcoT/36Kxw8eNC+a2hXF44j5w4cyOMzUNcbu9oZv2YArTZ9CkJkb1cL2dQ+D8HY5GQYOrTtm+UJB/JBW2O0jwF+SEqC2lvntHHr5+M/Q0HBj34JfovPoMvNzc3zm0b+MsTb0enSPgSgPtrl03PPR40aDaNGj3I6oN5UA/ccyIfi07+BPjsbQlo9SnbkyBE4fuyYX4PPO0gpeTcvL89vu436LQN4O/Xrebhd1xwydAgkJ49zWujhCk+C2WaDsBHOXxQ5fOgQFDqv5Xtr3uPj/T017DcA+M/Cy+VyZ6U9lsU3FTMTEuaqZfLezemWQ2yFjJZQipqfG6gjbOneoqL/943Fa2tFoVAc3b17t/dTjB6Y9xsAHvgiVRFAAQkAAUQXk0kJADFFQwBfJAAEEF1MJiUAxBQNAXyRABBAdDGZlAAQUzQE8EUCQADRxWRSAkBM0RDAFwkAAUQXk0kJADFFQwBfJAAEEF1MJiUAxBQNAXyRABBAdDGZlAAQUzQE8EUCQADRxWRSAkBM0RDAFwkAAUQXk0kJADFFQwBfJAAEEF1MJiUAxBQNAXyRABBAdDGZlAAQUzQE8EUCQADRxWRSAkBM0RDAFwkAAUQXk8l/A9aTCPlsOtVVAAAAAElFTkSuQmCC);
    width: 128px;
    display: inline-block;
    vertical-align: middle;
    height: 128px;
}

.page-center {
    display: inline-block;
    position: relative;
    left: 50%;
    transform: translate(-50%, 0);
}

    .page-center .btn-back {
        margin: 50px auto 0 auto;
        text-decoration: none;
        border: 1px solid #75787b;
        background: white;
        color: #75787b;
        padding: 7px 0;
        width: 80px;
        text-align: center;
        font-size: 12px;
        text-transform: uppercase;
        font-weight: bold;
        letter-spacing: 0.6px;
        cursor: pointer;
    }
        .page-center .btn-back:hover {
            background-color: white;
            color: #004890;
            text-decoration: none;
            border-color: #004890;
        }

.page-box {
    display: inline-block;
    position: relative;
    padding: 30px 50px;
    margin: 30px auto;
    color: #3176bb;
    left: 50%;
    transform: translate(-50%, 0);
}

    .page-box h1 {
        display: block;
        width: 100%;
        margin: 20px 0;
        color: black;
    }

    .page-box .page-button {
        display: block;
        margin: auto;
        margin-top: 10px;
    }

    .page-box .page-button-text {
        display: block;
        text-align: center;
        margin-top: 10px;
    }

.input-text-only {
    font-size: 14px;
    padding: 3px 0;
    margin: 0 0 15px 0;
    border-bottom: 2px solid transparent;
    color: black;
    font-weight: normal;
    display: block;
}

.input-about {
    min-width: 300px;
}

.page-input {
    position: relative;
    font-size: 14px;
    padding: 7px 11px;
    display: block;
    margin: 0 0 15px 0;
    color: black;
    border: 1px solid #3176BB;
    min-width: 300px;
}

textarea.page-input {
    width: 300px;
    color: black;
    max-height: 250px;
}

.page-input:focus {
    outline: none;
    border-color: #3176bb;
}

.page-input-box {
    font-size: 14px;
    display: block;
    position: relative;
}

    .page-input-box.has-error .page-input {
        border-color: #AC0C0C;
    }

.page-input-placeholder {
    display: block;
    position: absolute;
    z-index: 5;
    transition: all 0.3s ease-in-out;
}

.btn-container .page-button {
    float: right;
    margin-left: 5px;
}

.page-button {
    text-decoration: none;
    border: 1px solid #3176bb;
    background: #3176bb;
    color: white;
    padding: 10px 5px;
    min-width: 120px;
    text-align: center;
    font-size: 12px;
    text-transform: uppercase;
    font-weight: bold;
    letter-spacing: 0.6px;
    cursor: pointer;
}



    .page-button:hover {
        background-color: #004890;
        color: white;
        text-decoration: none;
    }

    .page-button.btn-back {
        display: block;
        width: 70px;
    }

        .page-button.btn-back:before {
            content: ""<"";
            font-size: 17px;
            padding-right: 10px;
        }

    .page-button.btn-long {
        width: 135px;
        text-align: center;
    }

    .page-button.btn-add {
        display: block;
    }




.page-button-text {
    text-transform: uppercase;
    text-decoration: none;
    color: #3176bb;
    font-weight: bold;
    font-size: 14px;
}

    .page-button-text:hover {
        color: #004890;
    }

.page-grid {
    border-collapse: collapse;
    margin-bottom: 20px;
    width: 100%;
    margin-top: 20px;
}

    .page-grid thead th {
        padding: 10px;
        background: #3176bb;
        color: white;
        font-weight: normal;
        text-align: left;
    }

        .page-grid thead th:nth-child(2) {
            min-width: 150px;
        }

        .page-grid thead th:first-child {
            min-width: 150px;
        }

        .page-grid thead th:last-child {
        }

    .page-grid tbody td {
        padding: 4px 10px;
    }

    .page-grid tbody tr:nth-child(2n+0) {
        background: #F9F7F7;
    }

    .page-grid tbody td:last-child {
        text-align: right;
    }

    .page-grid tbody td:nth-child(3) {
        text-align: right;
    }

    .page-grid tbody a {
        display: inline-block;
        text-decoration: none;
        text-transform: uppercase;
        font-weight: bold;
        color: #3176bb;
    }

        .page-grid tbody a:hover {
            color: #004890;
            text-decoration: underline;
        }

.page-grid-top {
    margin: 20px 0 20px 0;
    position: relative;
    min-width: 450px;
}

    .page-grid-top .btn-add {
        display: inline-block;
        position: absolute;
        top: 50%;
        right: 0;
        transform: translate(0, -50%);
    }

");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get
            {
                return ViewModel.AddCrud || ViewModel.AddAuthentication;
            }
        }
    }
}
