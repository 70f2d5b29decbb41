/* Stand-in for the native SEUIF97 steam tables (libseuif97): IAPWS-IF97 regions 1, 2 and 4 only.
 * Entry points take (MPa | degC, second input, property) and return -1 on failure or outside
 * regions 1, 2 and 4 (region 3 is not covered). Properties: 0 p MPa, 1 t degC, 3 v m3/kg,
 * 4 h kJ/kg, 7 u kJ/kg. Backward directions (p-h, p-v) solve the forward equations. */
#include <math.h>

enum { P_ = 0, T_ = 1, V_ = 3, H_ = 4, U_ = 7 };
#define R 0.461526
#define PMIN 0.000611
#define PMAX 100.0
#define PC 22.064
#define TMIN 273.15
#define TMAX 1073.15
#define TC 647.096
#define T13 623.15
#define OUT(c) if (!(c)) return -1
typedef struct { double p, t, v, h, u; } st; /* MPa, K, m3/kg, kJ/kg, kJ/kg */

static const signed char I1[34] = {0,0,0,0,0,0,0,0,1,1,1,1,1,1,2,2,2,2,2,3,3,3,4,4,4,5,8,8,21,23,29,30,31,32};
static const signed char J1[34] = {-2,-1,0,1,2,3,4,5,-9,-7,-1,0,1,3,-3,0,1,3,17,-4,0,6,-5,-2,10,-8,-11,-6,-29,-31,-38,-39,-40,-41};
static const double n1[34] = {
    1.4632971213167e-01, -8.4548187169114e-01, -3.7563603672040e+00, 3.3855169168385e+00, -9.5791963387872e-01,
    1.5772038513228e-01, -1.6616417199501e-02, 8.1214629983568e-04, 2.8319080123804e-04, -6.0706301565874e-04,
    -1.8990068218419e-02, -3.2529748770505e-02, -2.1841717175414e-02, -5.2838357969930e-05, -4.7184321073267e-04,
    -3.0001780793026e-04, 4.7661393906987e-05, -4.4141845330846e-06, -7.2694996297594e-16, -3.1679644845054e-05,
    -2.8270797985312e-06, -8.5205128120103e-10, -2.2425281908000e-06, -6.5171222895601e-07, -1.4341729937924e-13,
    -4.0516996860117e-07, -1.2734301741641e-09, -1.7424871230634e-10, -6.8762131295531e-19, 1.4478307828521e-20,
    2.6335781662795e-23, -1.1947622640071e-23, 1.8228094581404e-24, -9.3537087292458e-26};
static const signed char J0[9] = {0,1,-5,-4,-3,-2,-1,2,3};
static const double n0[9] = {
    -9.6927686500217e+00, 1.0086655968018e+01, -5.6087911283020e-03, 7.1452738081455e-02, -4.0710498223928e-01,
    1.4240819171444e+00, -4.3839511319450e+00, -2.8408632460772e-01, 2.1268463753307e-02};
static const signed char I2[43] = {1,1,1,1,1,2,2,2,2,2,3,3,3,3,3,4,4,4,5,6,6,6,7,7,7,8,8,9,10,10,10,16,16,18,20,20,20,21,22,23,24,24,24};
static const signed char J2[43] = {0,1,2,3,6,1,2,4,7,36,0,1,3,6,35,1,2,3,7,3,16,35,0,11,25,8,36,13,4,10,14,29,50,57,20,35,48,21,53,39,26,40,58};
static const double n2[43] = {
    -1.7731742473213e-03, -1.7834862292358e-02, -4.5996013696365e-02, -5.7581259083432e-02, -5.0325278727930e-02,
    -3.3032641670203e-05, -1.8948987516315e-04, -3.9392777243355e-03, -4.3797295650573e-02, -2.6674547914087e-05,
    2.0481737692309e-08, 4.3870667284435e-07, -3.2277677238570e-05, -1.5033924542148e-03, -4.0668253562649e-02,
    -7.8847309559367e-10, 1.2790717852285e-08, 4.8225372718507e-07, 2.2922076337661e-06, -1.6714766451061e-11,
    -2.1171472321355e-03, -2.3895741934104e+01, -5.9059564324270e-18, -1.2621808899101e-06, -3.8946842435739e-02,
    1.1256211360459e-11, -8.2311340897998e+00, 1.9809712802088e-08, 1.0406965210174e-19, -1.0234747095929e-13,
    -1.0018179379511e-09, -8.0882908646985e-11, 1.0693031879409e-01, -3.3662250574171e-01, 8.9185845355421e-25,
    3.0629316876232e-13, -4.2002467698208e-06, -5.9056029685639e-26, 3.7826947613457e-06, -1.2768608934681e-15,
    7.3087610595061e-29, 5.5414715350778e-17, -9.4369707241210e-07};
static const double n4[11] = {0, 1.1670521452767e+03, -7.2421316703206e+05, -1.7073846940092e+01, 1.2020824702470e+04,
    -3.2325550322333e+06, 1.4915108613530e+01, -4.8232657361591e+03, 4.0511340542057e+05, -2.3855557567849e-01,
    6.5017534844798e+02};

/* v, h and u from the Gibbs free energy derivatives g_pi, g_tau (dimensionless). */
static st gibbs(double p, double t, double pi, double tau, double gp, double gt)
{
    st s = {p, t, pi * gp * R * t / p / 1000, tau * gt * R * t, 0};
    s.u = s.h - 1000 * p * s.v;
    return s;
}

static st r1(double p, double t)
{
    double pi = p / 16.53, tau = 1386 / t, a = 7.1 - pi, b = tau - 1.222, gp = 0, gt = 0;
    for (int k = 0; k < 34; k++) {
        double term = n1[k] * pow(a, I1[k]) * pow(b, J1[k]);
        gp -= term * I1[k] / a;
        gt += term * J1[k] / b;
    }
    return gibbs(p, t, pi, tau, gp, gt);
}

static st r2(double p, double t)
{
    double pi = p, tau = 540 / t, b = tau - 0.5, gp = 1 / pi, gt = 0;
    for (int k = 0; k < 9; k++) gt += n0[k] * J0[k] * pow(tau, J0[k] - 1);
    for (int k = 0; k < 43; k++) {
        double term = n2[k] * pow(pi, I2[k]) * pow(b, J2[k]);
        gp += term * I2[k] / pi;
        gt += term * J2[k] / b;
    }
    return gibbs(p, t, pi, tau, gp, gt);
}

static double psat(double t)
{
    double th = t + n4[9] / (t - n4[10]), a = th * th + n4[1] * th + n4[2];
    double b = n4[3] * th * th + n4[4] * th + n4[5], c = n4[6] * th * th + n4[7] * th + n4[8];
    return pow(2 * c / (-b + sqrt(b * b - 4 * a * c)), 4);
}

static double tsat(double p)
{
    double be = pow(p, 0.25), e = be * be + n4[3] * be + n4[6];
    double f = n4[1] * be * be + n4[4] * be + n4[7], g = n4[2] * be * be + n4[5] * be + n4[8];
    double d = 2 * g / (-f - sqrt(f * f - 4 * e * g)), m = n4[10] + d;
    return (m - sqrt(m * m - 4 * (n4[9] + n4[10] * d))) / 2;
}

/* Region 2-3 boundary (B23). */
static double p23(double t) { return 3.4805185628969e+02 - 1.1671859879975e+00 * t + 1.0192970039326e-03 * t * t; }
static double t23(double p) { return 5.7254459862746e+02 + sqrt((p - 1.3918839778870e+01) / 1.0192970039326e-03); }

static double get(const st *s, int prop)
{
    switch (prop) {
    case P_: return s->p;
    case T_: return s->t - 273.15;
    case V_: return s->v;
    case H_: return s->h;
    case U_: return s->u;
    }
    return -1;
}

static st mix(st l, st g, double x)
{
    st s = {l.p, l.t, l.v + x * (g.v - l.v), l.h + x * (g.h - l.h), l.u + x * (g.u - l.u)};
    return s;
}

/* Temperature in [a, b] where property prop of region r at p equals y (Illinois false position); NAN if not bracketed. */
static double solve(st (*r)(double, double), double p, int prop, double y, double a, double b)
{
    st sa = r(p, a), sb = r(p, b);
    double fa = get(&sa, prop) - y, fb = get(&sb, prop) - y, c = a;
    if (fa * fb > 0) return NAN;
    for (int k = 0, side = 0; k < 200 && fabs(b - a) > 1e-11 * b; k++) {
        c = fa == fb ? (a + b) / 2 : (a * fb - b * fa) / (fb - fa);
        st sc = r(p, c);
        double fc = get(&sc, prop) - y;
        if (fc == 0) return c;
        if (fc * fb > 0) { b = c; fb = fc; if (side == -1) fa /= 2; side = -1; }
        else { a = c; fa = fc; if (side == 1) fb /= 2; side = 1; }
    }
    return c;
}

/* State at p from h or v (in = H_ or V_): region 1 up to tl, two-phase, region 2 from tv; between tl and tv above 16.53 MPa is region 3. */
static int backward(double p, int in, double y, st *s)
{
    double tl = T13, tv = p <= psat(T13) ? (tl = tsat(p)) : t23(p), t;
    st l = r1(p, tl), g = r2(p, tv);
    double yl = get(&l, in), yg = get(&g, in);
    if (y <= yl) {
        /* Liquid volume has its minimum near 4 degC: prefer the warmer root. */
        t = solve(r1, p, in, y, in == V_ ? 277.15 : TMIN, tl);
        if (isnan(t) && in == V_) t = solve(r1, p, in, y, TMIN, 277.15);
        *s = r1(p, t);
    } else if (y >= yg) {
        t = solve(r2, p, in, y, tv, TMAX);
        *s = r2(p, t);
    } else if (tl == tv) {
        *s = mix(l, g, (y - yl) / (yg - yl));
        return 1;
    } else
        return 0;
    return !isnan(t);
}

static double sat(double p, double t, double x, int prop)
{
    st s = {p, t, 0, 0, 0};
    OUT(x >= 0 && x <= 1);
    if (prop == P_ || prop == T_) return get(&s, prop);
    OUT(t <= T13);
    s = mix(r1(p, t), r2(p, t), x);
    return get(&s, prop);
}

double seupt(double p, double t, int prop)
{
    st s;
    t += 273.15;
    OUT(p >= PMIN && p <= PMAX && t >= TMIN && t <= TMAX);
    if (t <= T13 && p >= psat(t)) s = r1(p, t);
    else if (t <= T13 || p <= p23(t)) s = r2(p, t);
    else return -1;
    return get(&s, prop);
}

double seuph(double p, double h, int prop)
{
    st s;
    OUT(p >= PMIN && p <= PMAX && backward(p, H_, h, &s));
    return get(&s, prop);
}

double seupv(double p, double v, int prop)
{
    st s;
    OUT(p >= PMIN && p <= PMAX && v > 0 && backward(p, V_, v, &s));
    return get(&s, prop);
}

double seupx(double p, double x, int prop)
{
    OUT(p >= PMIN && p <= PC);
    return sat(p, tsat(p), x, prop);
}

double seutx(double t, double x, int prop)
{
    t += 273.15;
    OUT(t >= TMIN && t <= TC);
    return sat(psat(t), t, x, prop);
}
